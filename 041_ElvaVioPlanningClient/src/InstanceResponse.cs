using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Response for instances
    /// </summary>
    [XmlRoot("response")]
    public class InstanceResponse : MetadataResponse
    {
        /// <summary>
        /// Gets or sets the output.
        /// </summary>
        /// <value>
        /// The output.
        /// </value>
        [XmlElement("output")]
        public InstanceOutput Output { get; set; }
    }
}
