using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Simple POCO object for holding collection of version and other meta information.
    /// </summary>
    public class VersionsContainer
    {
        /// <summary>
        /// Gets the sequence number
        /// </summary>
        [XmlAttribute("seqNo")]
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Gets the collection of versions
        /// </summary>
        [XmlElement("version")]
        public Collection<Version> Versions { get; } = new Collection<Version>();
    }
}
