namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Contains static constants for the system.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Default worksheet name for the location map.
        /// </summary>
        public const string ReportingLocationMapSheetName = "CrossfireHiddenWorksheet";
    }
}
