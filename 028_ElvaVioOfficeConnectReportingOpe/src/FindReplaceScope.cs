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
        Book,

        /// <summary>
        /// The selected sheets, as <see cref="SelectedSheets"/>.
        /// </summary>
        FindInSheet = SelectedSheets,

        /// <summary>
        /// The selected book, as <see cref="Book"/>.
        /// </summary>
        FindInBook = Book
    }
}
