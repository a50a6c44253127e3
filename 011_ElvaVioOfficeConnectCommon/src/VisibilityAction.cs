namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Enum to define visibility actions for task panes
    /// </summary>
    public enum VisibilityAction
    {
        /// <summary>
        /// None means the pane's state is left as it is.
        /// </summary>
        None,

        Hide,

        Restore,

        DoNothing = None,

        Show = Restore
    }
}
