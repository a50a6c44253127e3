namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Enum to define task pane visibility behaviors
    /// </summary>
    public enum TaskPaneType
    {
        /// <summary>
        /// Values parallel SheetType for the matching checks in TaskPaneVisibilityHelper.
        /// </summary>
        None,

        Reporting,

        Planning,

        Filters,

        Apps,

        Login,

        ReportDesign = Reporting
    }
}
