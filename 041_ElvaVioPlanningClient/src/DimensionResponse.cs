using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Defines response for dimensions
    /// </summary>
    [XmlRoot("response")]
    public class DimensionResponse : MetadataResponse
    {
        /// <summary>
        /// Gets or sets the output.
        /// </summary>
        /// <value>
        /// The output.
        /// </value>
        [XmlElement("output")]
        public DimensionOutput Output { get; set; }
    }
}
