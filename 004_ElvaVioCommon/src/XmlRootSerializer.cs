/*
 * Wraps an IXmlSerializable so its content sits inside a chosen root element. Writing emits a
 * start element from the XmlRootAttribute's name and namespace, lets the wrapped object write its
 * content, then closes the element. Reading moves to the content, checks the local element name
 * and then hands the reader to the wrapped object. Both constructor arguments must be non-null.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Common
{
    internal class XmlRootSerializer : IXmlSerializable
    {
        private readonly XmlRootAttribute xmlRootAttribute;

        private readonly IXmlSerializable wrappedObject;

        public XmlRootSerializer(XmlRootAttribute xmlRootAttribute, IXmlSerializable wrappedObject)
        {
            this.xmlRootAttribute = Throw.IfNull(xmlRootAttribute, nameof(xmlRootAttribute));
            this.wrappedObject = Throw.IfNull(wrappedObject, nameof(wrappedObject));
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Throw.IfNull(reader, nameof(reader));

            reader.MoveToContent();

            // Only the local name is compared, so an element with the right name in a different
            // namespace is still accepted.
            if(reader.LocalName != this.xmlRootAttribute.ElementName)
            {
                throw new XmlException(
                    $"Expected element name to be {this.xmlRootAttribute.ElementName} but got {reader.LocalName}");
            }

            this.wrappedObject.ReadXml(reader);
        }

        public void WriteXml(XmlWriter writer)
        {
            Throw.IfNull(writer, nameof(writer));

            writer.WriteStartElement(this.xmlRootAttribute.ElementName, this.xmlRootAttribute.Namespace);
            this.wrappedObject.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
