namespace ElvaVio.Common
{
    /// <summary>
    /// A flag that code raises around work whose side effects (events, notifications) should be
    /// ignored while it runs. Suppress calls nest; a Resume with nothing suppressed does nothing.
    /// </summary>
    public class Suppression
    {
        private readonly object syncRoot = new object();
        private int count;

        /// <summary>
        /// True between a Suppress and its matching Resume.
        /// </summary>
        public bool IsSuppressed
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.count > 0;
                }
            }
        }

        public void Suppress()
        {
            lock (this.syncRoot)
            {
                this.count++;
            }
        }

        public void Resume()
        {
            lock (this.syncRoot)
            {
                if (this.count > 0)
                {
                    this.count--;
                }
            }
        }
    }
}
