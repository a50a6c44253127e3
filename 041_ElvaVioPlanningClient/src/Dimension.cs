/*
 * Maps a dimension and its top-level values, given as repeated "dimensionValue" elements, to XML;
 * it is identified by Name.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public class Dimension : IEntity
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        public string UniqueName => Name;

        [XmlAttribute("seqNo")]
        public int SequenceNumber { get; set; }

        [XmlAttribute("shortName")]
        public string ShortName { get; set; }

        [XmlAttribute("isRequired")]
        public bool IsRequired { get; set; }

        /// <summary>
        /// Starts true, so a missing allowRollup attribute on read leaves rollup allowed.
        /// </summary>
        [XmlAttribute("allowRollup")]
        public bool AllowRollup { get; set; } = true;

        [XmlAttribute("hasUncategorized")]
        public bool HasUncategorized {get; set; }

        [XmlAttribute("hasUncategorizedAsDefault")]
        public bool HasUncategorizedAsDefault { get; set; }

        [XmlAttribute("filterOnly")]
        public bool FilterOnly { get; set; }

        /// <summary>
        /// These ShouldSerialize methods keep defaults out of the XML: shortName only when
        /// non-empty, allowRollup only when false, filterOnly only when true. IsRequired, the two
        /// uncategorized flags and autoCreate are always written.
        /// </summary>
        public bool ShouldSerializeShortName()
        {
            return !string.IsNullOrEmpty(ShortName);
        }

        public bool ShouldSerializeAllowRollup()
        {
            return !AllowRollup;
        }

        public bool ShouldSerializeFilterOnly()
        {
            return FilterOnly;
        }

        [XmlAttribute("autoCreate")]
        public YesNo AutoCreate { get; set; }

        [XmlElement("dimensionValue")]
        public Collection<DimensionValue> DimensionValues { get; private set; }

        public Dimension()
        {
            // The constructor creates the collection that XmlSerializer fills, since its setter is
            // private.
            DimensionValues = new Collection<DimensionValue>();
        }
    }
}
