namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Helper class with constants used for Worksheets.
    /// </summary>
    public static class WorksheetConstants
    {
        public const string SheetIdPropertyName = "AdaptiveReportingSheetKey";
        public const string PlanningSheetProperty = "AdaptivePlanningSheet";

        /// <summary>
        /// Fallback values used when real worksheet limits are unavailable; columns are counted
        /// from 1.
        /// </summary>
        public static readonly int FallbackFirstColumn = 1;

        /// <summary>
        /// Maximum number of rows as specified by documentation.
        /// </summary>
        public static readonly int FallbackMaximumNumberOfRows = 1048576;

        /// <summary>
        /// Maximum number of columns as specified by documentation.
        /// </summary>
        public static readonly int FallbackMaximumNumberOfColumns = 16384;

        public static readonly string CellReferenceIdPropertyName = "CurrentId";

    }
}
