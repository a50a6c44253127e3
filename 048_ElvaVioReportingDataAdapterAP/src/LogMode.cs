namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Represents when the debug files of a request are kept.
    /// </summary>
    internal enum LogMode
    {
        /// <summary>
        /// No request is selectively logged.
        /// </summary>
        None,

        /// <summary>
        /// The files of a request are kept only when it fails or takes longer than the latency threshold.
        /// </summary>
        ErrorAndHighLatency
    }
}
