using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// One attribute/value pair that narrows a cell drilldown.
    /// </summary>
    public class CellExplorerAttribute
    {
        /// <summary>
        /// Gets or sets the id of the account attribute.
        /// </summary>
        [XmlAttribute("attrId")]
        public string AttributeId { get; set; }

        /// <summary>
        /// Gets or sets the id of the account attribute's value.
        /// </summary>
        [XmlAttribute("attrValueId")]
        public string AttributeValueId { get; set; }
    }
}
