namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Mode the find/replace view is opened in.
    /// </summary>
    public enum FindReplaceViewMode
    {
        /// <summary>
        /// Indicating the view is opened in Find mode.
        /// </summary>
        Find,

        /// <summary>
        /// Indicating the view is opened in Replace mode.
        /// </summary>
        Replace
    }
}
