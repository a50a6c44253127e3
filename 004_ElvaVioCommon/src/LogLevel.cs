namespace ElvaVio.Common
{
    /// <summary>
    /// Ordered by severity, so numeric comparisons such as level &gt;= Warning select that level
    /// and everything above it.
    /// </summary>
    public enum LogLevel
    {
        Verbose = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        Critical = 4,
        /// <summary>
        /// Trace and Debug are below Verbose; Off is above every level, so as a minimum it lets
        /// nothing through.
        /// </summary>
        Trace = -2,
        Debug = -1,
        Off = 5
    }
}
