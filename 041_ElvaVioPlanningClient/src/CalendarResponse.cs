using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Response for calendar 
    /// </summary>
    [XmlRoot("response")]
    public class CalendarResponse : XmlResponse
    {
        /// <summary>
        /// Gets or sets the output.
        /// </summary>
        /// <value>
        /// The output.
        /// </value>
        [XmlElement("output")]
        public CalendarOutput Output { get; set; }
    }
}
