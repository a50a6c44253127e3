namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System.Threading;

    /// <summary>
    /// A counter that several threads can count up and down safely.
    /// </summary>
    internal sealed class InterlockedCounter
    {
        private int value;

        /// <summary>
        /// Gets the current count.
        /// </summary>
        public int Value => Volatile.Read(ref this.value);

        /// <summary>
        /// Counts one up.
        /// </summary>
        /// <returns>The new count.</returns>
        public int Increment() => Interlocked.Increment(ref this.value);

        /// <summary>
        /// Counts one down.
        /// </summary>
        /// <returns>The new count.</returns>
        public int Decrement() => Interlocked.Decrement(ref this.value);
    }
}
