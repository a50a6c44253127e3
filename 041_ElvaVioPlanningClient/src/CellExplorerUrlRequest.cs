/*
 * Builds the "call" XML request for the getCellExplorerUrl method, with a params element and four
 * optional lists of dimension and attribute selections. Its reply is read as a
 * CellExplorerUrlResponse.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    [XmlRoot("call")]
    public class CellExplorerUrlRequest : XmlRequest<CellExplorerUrlResponse>
    {
        /// <summary>
        /// Supplies the method name to the XmlRequest base.
        /// </summary>
        protected override string InternalMethodName => "getCellExplorerUrl";

        [XmlElement("params")]
        public CellExplorerUrlParameters Parameters { get; set; }
        
        /// <summary>
        /// Each ShouldSerialize method here drops its wrapper element when the list is empty, so an
        /// empty request sends no empty "dimensions" or attribute elements.
        /// </summary>
        public bool ShouldSerializeDimensions()
        {
            return Dimensions.Count > 0;
        }

        [XmlArray("dimensions")]
        [XmlArrayItem("dimension")]
        public Collection<CellExplorerDimension> Dimensions { get; } = new Collection<CellExplorerDimension>();
        
        public bool ShouldSerializeAccountAttributes()
        {
            return AccountAttributes.Count > 0;
        }

        [XmlArray("accountAttributes")]
        [XmlArrayItem("accountAttribute")]
        public Collection<CellExplorerAttribute> AccountAttributes { get; } = new Collection<CellExplorerAttribute>();
        
        public bool ShouldSerializeLevelAttributes()
        {
            return LevelAttributes.Count > 0;
        }

        [XmlArray("levelAttributes")]
        [XmlArrayItem("levelAttribute")]
        public Collection<CellExplorerAttribute> LevelAttributes { get; } = new Collection<CellExplorerAttribute>();
        
        public bool ShouldSerializeDimensionAttributes()
        {
            return DimensionAttributes.Count > 0;
        }

        /// <summary>
        /// Written as "dimAttributes" with "dimAttribute" items, unlike the property name.
        /// </summary>
        [XmlArray("dimAttributes")]
        [XmlArrayItem("dimAttribute")]
        public Collection<CellExplorerAttribute> DimensionAttributes { get; } = new Collection<CellExplorerAttribute>();
    }
}
