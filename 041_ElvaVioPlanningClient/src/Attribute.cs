/*
 * Maps a dimension attribute and its values to XML. The values are repeated "attributeValue"
 * elements whose collection the constructor creates, and the attribute is identified by Name.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using static ElvaVio.Common.StringExtensions;

namespace ElvaVio.Planning.Client
{
    public class Attribute : IEntity
    {
        public Attribute()
        {
            AttributeValues = new Collection<AttributeValue>();  
        }

        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Represents Dimension Attribute name.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }
        
        [XmlAttribute("seqNo")]
        public int SequenceNumber { get; set; }

        public string UniqueName => Name;

        [XmlAttribute("type")]
        public AttributeType AttributeType { get; set; }

        /// <summary>
        /// Represents Dimension Id for attribute.
        /// </summary>
        [XmlAttribute("dimension-id")]
        public string DimensionId { get; set; }

        [XmlElement("attributeValue")]
        public Collection<AttributeValue> AttributeValues { get; private set; }

        /// <summary>
        /// XmlSerializer calls this by naming convention, so dimension-id is left out when
        /// DimensionId is null, empty, or "0" by EqualsOrdinal.
        /// </summary>
        public bool ShouldSerializeDimensionId() => !string.IsNullOrEmpty(DimensionId) && !DimensionId.EqualsOrdinal("0");
    }
}
