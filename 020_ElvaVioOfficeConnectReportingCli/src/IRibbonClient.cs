namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Marks ribbon controls as dirty; the host then calls back to get their current state.
    /// </summary>
    public interface IRibbonClient
    {
        /// <summary>
        /// Marks ribbon controls as dirty. The host is responsible for causing this
        /// control to refresh its state by calling back to ribbon to get the updated state.
        /// </summary>
        /// <param name="controlId">The id of the control to set to dirty state.</param>
        void InvalidateControl(string controlId);

        /// <summary>
        /// Invalidates all controls for refresh
        /// </summary>
        void InvalidateAllControls();
    }
}
