using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Response for Attribute
    /// </summary>
    [XmlRoot("response")]
    public class AttributeResponse : MetadataResponse
    {
        /// <summary>
        /// Gets or sets the output.
        /// </summary>
        /// <value>
        /// The output.
        /// </value>
        [XmlElement("output")]
        public AttributeOutput Output { get; set; }
    }
}
