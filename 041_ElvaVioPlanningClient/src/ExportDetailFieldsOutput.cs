/*
 * Export output: each detailFields element becomes one DetailFieldsContainer, kept in document
 * order.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public class ExportDetailFieldsOutput
    {
        [XmlElement("detailFields")]
        public Collection<DetailFieldsContainer> DetailFieldsContainers { get; set; } = new Collection<DetailFieldsContainer>();
    }
}
