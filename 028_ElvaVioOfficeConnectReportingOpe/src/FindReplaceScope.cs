namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Specifies the scope to use for actions.
    /// </summary>
    public enum FindReplaceScope
    {
        /// <summary>
        /// All selected sheets.
        /// </summary>
        SelectedSheets,

        /// <summary>
        /// Selected book.
        /// </summary>
        Book
    }
}
