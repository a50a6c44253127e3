namespace ElvaVio.Common.Office.Excel
{
    /// <summary>
    /// The result of verifying a <see cref="LinkSource"/> against its file.
    /// </summary>
    public enum LinkSourceStatus
    {
        /// <summary>
        /// The sheet exists, but the named object does not.
        /// </summary>
        LinkSourceNotFound,

        /// <summary>
        /// The sheet of the link source does not exist in the file.
        /// </summary>
        SheetNotFound,

        /// <summary>
        /// The file does not exist.
        /// </summary>
        FileNotFound,

        /// <summary>
        /// The file cannot be read as an Open XML workbook, as an encrypted workbook cannot.
        /// </summary>
        FileIsEncrypted,

        /// <summary>
        /// The link source exists in the file.
        /// </summary>
        Found,
    }
}
