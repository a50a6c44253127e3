using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Defines a currency response
    /// </summary>
    [XmlRoot("response")]
    public class CurrencyResponse : MetadataResponse
    {
        /// <summary>
        /// Gets or sets the output.
        /// </summary>
        [XmlElement("output")]
        public CurrencyOutput Output{ get; set; }
    }
}
