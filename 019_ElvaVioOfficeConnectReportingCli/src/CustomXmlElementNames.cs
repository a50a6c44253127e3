namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// Root element names that tell stored parts apart, so a legacy part can be recognised
    /// separately from an adaptive compressed part.
    /// </summary>
    internal static class CustomXmlElementNames
    {
        /// <summary>
        /// The root element name used for custom XML parts used to store Legacy custom XML part.
        /// </summary>
        public const string LegacyDocumentDataElementName = "DocumentDataWrapper";

        /// <summary>
        /// The root element name used for custom XML parts containing Adaptive Compressed XML.
        /// </summary>
        public const string AdaptiveCompressedXmlElementName = "AdaptiveCompressedXml";
    }
}
