namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    // Microsoft.Office.Interop.Excel.XLInsertShiftDirection only have "down" and "right" values.
    // See https://docs.microsoft.com/en-us/dotnet/api/microsoft.office.interop.excel.xlinsertshiftdirection?view=excel-pia
    
    // Microsoft.Office.Interop.Excel.XlDeleteShiftDirection doesn't allow for application decision.
    // See https://docs.microsoft.com/en-us/dotnet/api/microsoft.office.interop.excel.xldeleteshiftdirection

    // These enum values derive from the Excel XlInsertShiftDirection values.
    
    /// <summary>
    /// Describes the method in which cells are shifted when a range is inserted or deleted.
    /// </summary>
    public enum InsertShiftDirection
    {
        /// <summary>
        /// The cells being shifted are based on the application.
        /// </summary>
        ApplicationDecision = 0,

        /// <summary>
        /// The cells will be shifted down.
        /// </summary>
        Down = -4121,

        /// <summary>
        /// The cells will be shifted to the right.
        /// </summary>
        ToRight = -4161,
    }
}
