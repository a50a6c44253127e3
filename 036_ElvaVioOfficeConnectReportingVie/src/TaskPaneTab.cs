namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The tabs on the task pane.
    /// </summary>
    public enum TaskPaneTab
    {
        /// <summary>
        /// The order of these values matches the tabs on the pane.
        /// </summary>
        Elements,
        Filters,
        SelectionDefinition,

        /// <summary>
        /// The review pane is the selection definition tab.
        /// </summary>
        Review = SelectionDefinition
    }
}
