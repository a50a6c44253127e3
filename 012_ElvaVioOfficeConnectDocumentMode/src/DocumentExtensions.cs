namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    ///  Extensions to allow for using a more readable Linq syntax to access Sheets off the Document class
    /// </summary>
    public static class DocumentExtensions
    {
        /// <summary>
        /// Gets the sheet.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="id">The id.</param>
        public static Sheet GetSheet(this Document document, System.Guid id)
        {
            if (document == null)
            {
                return null;
            }
            return document.GetSheetAsync(id).GetAwaiter().GetResult();
        }
    }
}
