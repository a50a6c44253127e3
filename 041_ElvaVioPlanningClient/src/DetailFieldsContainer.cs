using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Named container which contains list of detail fields.
    /// </summary>
    /// <remarks>
    /// This is a shared class consumed by ModelApi and REST API.
    /// </remarks>
    public class DetailFieldsContainer
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// XmlElement on a collection yields repeated detailField elements with no wrapper element.
        /// </summary>
        [XmlElement("detailField")]
        public Collection<DetailField> DetailFields { get; set; } = new Collection<DetailField>();
    }
}
