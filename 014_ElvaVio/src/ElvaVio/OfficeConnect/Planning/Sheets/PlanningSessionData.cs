namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;

    /// <summary>
    /// Tracks when the planning service was last called, so the add-in can tell that the server
    /// session has run out. Every request marks the session active.
    /// </summary>
    public sealed class PlanningSessionData
    {
        private readonly object syncRoot = new object();
        private DateTime? lastActive;

        public static PlanningSessionData Instance { get; } = new PlanningSessionData();

        private PlanningSessionData()
        {
        }

        /// <summary>
        /// Gets or sets how long the server keeps an idle session (the current instance's session
        /// timeout); until an instance is chosen the session does not time out.
        /// </summary>
        public TimeSpan SessionTimeout { get; set; } = TimeSpan.MaxValue;

        public void SetLastActive()
        {
            lock (this.syncRoot)
            {
                this.lastActive = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// True when the session was active once and has been idle longer than the session timeout.
        /// </summary>
        public bool HasSessionTimedOut()
        {
            lock (this.syncRoot)
            {
                return this.lastActive.HasValue
                    && DateTime.UtcNow - this.lastActive.Value > this.SessionTimeout;
            }
        }
    }
}
