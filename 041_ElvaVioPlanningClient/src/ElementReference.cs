using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Points to an element by its integer id. The private constructor is there for XmlSerializer.
    /// </summary>
    public class ElementReference
    {
        private ElementReference()
        {}

        public ElementReference(int id)
        {
            Id = id;
        }

        [XmlAttribute("id")]
        public int Id { get; set; }
    }
}
