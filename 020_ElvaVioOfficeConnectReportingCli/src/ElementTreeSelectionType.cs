namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Distinguishes the kinds of selection a node in the element tree can have.
    /// </summary>
    public enum ElementTreeSelectionType
    {
        /// <summary>
        ///     Selected in tree. Usually highlighted in some way.
        /// </summary>
        Selected,

        /// <summary>
        ///     Has a checkbox, which is checked. Used for multi-select/search rule trees.
        /// </summary>
        Checked,

        Self = Selected,

        Paint = Checked,

        All = Checked
    }
}
