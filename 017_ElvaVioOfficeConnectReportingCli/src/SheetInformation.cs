namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Provides additional information about a sheet relevant to Office Connect
    /// </summary>
    public class SheetInformation
    {
        /// <summary>
        /// The unique identifier for the sheet
        /// </summary>
        public System.Guid Id { get; init; }
        /// <summary>
        /// The sheet's name
        /// </summary>        
        public string Name { get; init; }
        /// <summary>
        /// Boolean indicating whether this sheet is present in the current workbook
        /// </summary>        
        public bool IsInWorkbook { get; init; }
        /// <summary>
        /// Boolean indicating whether this sheet is present in the documentmodel
        /// </summary>       
        public bool IsInDocument { get; init; }
        /// <summary>
        /// Boolean indicating whether this sheet has other content - e.g. if it is used as a target
        /// </summary>
        public bool HasContent { get; init; }
    }
}
