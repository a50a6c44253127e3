using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The value an element has for an attribute: both are given by id.
    /// </summary>
    public class ValueAttribute
    {
        [XmlAttribute("attributeId")]
        public string AttributeId { get; set; }

        [XmlAttribute("valueId")]
        public string ValueId { get; set; }
    }
}
