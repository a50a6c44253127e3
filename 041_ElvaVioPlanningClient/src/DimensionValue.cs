/*
 * Maps a dimension value, which may hold child values of the same type, to XML. Empty strings and
 * false flags marked with DefaultValue are not written.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public class DimensionValue : IEntity
    {
        [XmlElement("dimensionValue")]
        public Collection<DimensionValue> DimensionValues { get; } = new Collection<DimensionValue>();

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("displayName")]
        [DefaultValue("")]
        public string DisplayName { get; set; }

        [XmlAttribute("code")]
        [DefaultValue("")]
        public string Code { get; set; }


        /// <summary>
        /// Name, not Id or Code, identifies the value.
        /// </summary>
        public string UniqueName => Name;

        [XmlAttribute("shortName")]
        [DefaultValue("")]
        public string ShortName { get; set; }

        [XmlAttribute("description")]
        [DefaultValue("")]
        public string Description { get; set; }

        [XmlIgnore]
        public bool IsUncategorized { get; set; }
        
        /// <summary>
        /// Carries IsUncategorized as 1 or 0. On read any non-zero number, such as 2, becomes true
        /// and is written back as 1. DefaultValue(0) keeps the attribute out of the XML when false.
        /// </summary>
        [XmlAttribute("isUncategorized")]
        [DefaultValue(0)]
        public int IsUncategorizedValue
        {
            get => Convert.ToInt32(IsUncategorized);
            set => IsUncategorized = Convert.ToBoolean(value);
        }

        [XmlAttribute("hasUncategorized")]
        [DefaultValue(false)]
        public bool HasUncategorized { get; set; }

        /// <summary>
        /// Without DefaultValue, isDefault is written even when false.
        /// </summary>
        [XmlAttribute("isDefault")]
        public bool IsDefault { get; set; }

        [XmlAttribute("isTopLevelHierarchy")]
        [DefaultValue(false)]
        public bool IsTopLevelHierarchy { get; set; }
    }
}
