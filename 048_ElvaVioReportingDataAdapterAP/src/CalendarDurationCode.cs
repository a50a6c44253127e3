namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// The codes the planning service gives the strata (duration types) of its calendars.
    /// </summary>
    internal static class CalendarDurationCode
    {
        /// <summary>
        /// The code of the year stratum.
        /// </summary>
        public const string Year = "year";

        /// <summary>
        /// The code of the month stratum.
        /// </summary>
        public const string Month = "month";
    }
}
