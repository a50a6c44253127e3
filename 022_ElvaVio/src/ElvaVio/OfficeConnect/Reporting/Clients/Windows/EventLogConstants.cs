namespace ElvaVio.OfficeConnect.Reporting.Clients.Windows
{
    /// <summary>
    /// Event Log related constants.
    /// </summary>
    public static class EventLogConstants
    {
        /// <summary>
        /// Gets the name of the source.
        /// </summary>
        /// <remarks>This value cannot be changed without notifying DW team.</remarks>
        public const string SourceName = "Adaptive OfficeConnect";

        /// <summary>
        /// Event log trace category for Excel.
        /// </summary>
        /// <remarks>This value cannot be changed without notifying DW team.</remarks>
        public const int ExcelCategoryId = 1;

        /// <summary>
        /// Event log trace category for Word.
        /// </summary>
        /// <remarks>This value cannot be changed without notifying DW team.</remarks>
        public const int WordCategoryId = 2;

        /// <summary>
        /// Event log trace category for PowerPoint.
        /// </summary>
        /// <remarks>This value cannot be changed without notifying DW team.</remarks>
        public const int PowerPointCategoryId = 3;

        /// <summary>
        /// Event log trace category for ProductUpdater.
        /// </summary>
        /// <remarks>This value cannot be changed without notifying DW team.</remarks>
        public const int ProductUpdaterCategoryId = 6;
    }
}
