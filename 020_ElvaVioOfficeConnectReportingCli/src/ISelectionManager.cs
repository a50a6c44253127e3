namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Used to store and restore spreadsheet selection information on report refresh.
    /// </summary>
    public interface ISelectionManager
    {
        /// <summary>
        /// Store selection information
        /// </summary>
        void StoreLocationSelection();

        /// <summary>
        /// Restore selection information
        /// </summary>
        void RestoreLocationSelection();

        /// <summary>
        /// Clear stored selection information
        /// </summary>
        void ClearSelection();
    }
}
