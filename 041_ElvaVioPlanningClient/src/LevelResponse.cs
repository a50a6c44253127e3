using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Retrieves the level elements for the level dimension, available version, or sheet.
    /// </summary>
    [XmlRoot("response")]
    public class LevelResponse : MetadataResponse
    {
        /// <summary>
        /// Gets or sets the output of a successful call including the available levels.
        /// </summary>
        [XmlElement("output")]
        public LevelOutput Output { get; set; }
    }
}
