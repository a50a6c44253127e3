using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// One dimension/value pair that narrows a cell drilldown.
    /// </summary>
    public class CellExplorerDimension
    {
        /// <summary>
        /// Gets or sets the id of the dimension.
        /// </summary>
        [XmlAttribute("dimId")]
        public string DimensionId { get; set; }

        /// <summary>
        /// Gets or sets the id of the dimension's value.
        /// </summary>
        [XmlAttribute("dimValueId")]
        public string DimensionValueId { get; set; }
    }
}
