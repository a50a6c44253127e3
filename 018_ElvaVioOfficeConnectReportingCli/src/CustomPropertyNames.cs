namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Known custom property names
    /// </summary>
    public static class CustomPropertyNames
    {
        /// <summary>
        /// Current Reporting Engine document content identifier.
        /// </summary>
        public const string CurrentId = "CurrentId";

        /// <summary>
        /// Custom xml part id in Excel wookbooks.
        /// </summary>
        public const string CustomXmlPartId = "AdaptiveCustomXmlPartId";
    }
}
