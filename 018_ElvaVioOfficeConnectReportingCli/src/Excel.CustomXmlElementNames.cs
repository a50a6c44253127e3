/*
 * Holds the element and attribute names used by CompressedXmlContainer, plus a name for legacy
 * document data.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public static class CustomXmlElementNames
    {
        public const string CompressedXmlElementName = "AdaptiveCompressedXml";
        public const string CompressedXmlIdAttributeName = "id";

        public static readonly string LegacyDocumentDataElementName = "DocumentDataWrapper";
    }
}
