/*
 * Maps an attribute value, which may hold nested values of the same type, to XML. Code and
 * DisplayName are written only when non-empty, and the uncategorized flag travels as text.
 */
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public class AttributeValue : IEntity
    {
        public AttributeValue()
        {
            AttributeValues = new Collection<AttributeValue>();  
        }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("code")]
        public string Code { get; set; }

        public bool ShouldSerializeCode()
        {
            return !string.IsNullOrEmpty(Code);
        }

        [XmlAttribute("displayName")]
        public string DisplayName { get; set; }

        public bool ShouldSerializeDisplayName()
        {
            return !string.IsNullOrEmpty(DisplayName);
        }

        public string UniqueName => Name;

        [XmlIgnore]
        public bool IsUncategorized { get; private set; }

        /// <summary>
        /// Writes "1" or "0". Reading accepts what XmlConvert.ToBoolean accepts, such as "true" or
        /// "1" for true, and any other text like "yes" throws FormatException.
        /// </summary>
        [XmlAttribute("isUncategorized")]
        public string IsUncategorizedValue
        {
            get => IsUncategorized ? "1" : "0";
            set => IsUncategorized = XmlConvert.ToBoolean(value);
        }

        [XmlElement("attributeValue")]
        public Collection<AttributeValue> AttributeValues { get; private set; }
    }
}
