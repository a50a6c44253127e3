namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Enumerated possible cell types
    /// </summary>
    public enum ReportCellType
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// Criteria
        /// </summary>
        Criteria,

        /// <summary>
        /// Label
        /// </summary>
        Label        
    }
}
