using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Response for system Secured Dimensions metadata request
    /// </summary>
    [XmlRoot("response")]
    public class SecuredDimensionsResponse : MetadataResponse
    {
        /// <summary>
        /// Defines the output parameter for the secured dimension metdadata response
        /// </summary>
        [XmlElement("output")]
        public SecuredDimensionsOutput Output { get; set; }
    }
}
