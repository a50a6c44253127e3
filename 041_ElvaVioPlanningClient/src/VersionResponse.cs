using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Represents versions api reponse.
    /// </summary>
    [XmlRoot("response")]
    public class VersionResponse : MetadataResponse
    {
        /// <summary>
        /// Defines the output parameter for the versionss metdadata response
        /// </summary>
        [XmlElement("output")]
        public VersionOutput Output { get; set; }
    }
}
