using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Pair of Item and accompanying metadata section
    /// </summary>
    [XmlRoot("response")]
    public class ExportDetailFieldsResponse : MetadataResponse
    {
        /// <summary>
        /// Output stays null when the reply has no output element, for example on an error reply.
        /// </summary>
        [XmlElement("output")]
        public ExportDetailFieldsOutput Output { get; set; }
    }
}
