namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// Names the worksheet custom property that holds the identifier of the stored document part.
    /// </summary>
    internal static class CustomPropertyNames
    {
        #region Constants

        /// <summary>
        /// Worksheet custom property containing the Id that represents the document.
        /// </summary>
        public const string CurrentId = "CurrentId";

        #endregion
    }
}
