namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Receives the workbook-wide updating flag for elements.
    /// </summary>
    public interface IElementsStatusClient
    {
        /// <summary>
        /// Indicates whether or not at least one element is updating in a workbook.
        /// </summary>
        void SetElementsStatus(bool isUpdating);
    }
}
