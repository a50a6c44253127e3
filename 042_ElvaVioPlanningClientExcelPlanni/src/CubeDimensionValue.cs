namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    /// <summary>
    /// Represents a cube dimension value.
    /// </summary>
    public sealed class CubeDimensionValue : IXmlSerializable
    {
        /// <summary>
        /// Values nest recursively as v elements inside their parent v and form a tree. Attribute
        /// names are single letters to keep large hierarchies small.
        /// </summary>
        private const string RootElementName = "v";
        private const string IdAttributeName = "i";
        private const string NameAttributeName = "n";
        private const string CodeAttributeName = "c";
        private const string AttributeListAttributeName = "a";

        /// <summary>
        /// Gets the id.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the code.
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// Gets the attribute list.
        /// </summary>
        public string AttributeList { get; private set; }

        /// <summary>
        /// Gets the hierarchical values.
        /// </summary>
        public Collection<CubeDimensionValue> CubeDimensionValues { get; } = new Collection<CubeDimensionValue>();

        /// <summary>
        /// Used by the XML readers, which set the properties directly.
        /// </summary>
        private CubeDimensionValue()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CubeDimensionValue" /> class.
        /// </summary>
        /// <param name="id">The cube dimension value identifier.</param>
        /// <param name="name">The cube dimension value name.</param>
        /// <param name="attributeList">The attribute list.</param>
        public CubeDimensionValue(string id, string name, string attributeList)
        {
            // Id, name and attribute list are required. Code is optional here but required by the
            // four-argument constructor.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Value can't be null or empty.", "id");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }

            if (string.IsNullOrEmpty(attributeList))
            {
                throw new ArgumentException("Value can't be null or empty.", "attributeList");
            }

            Id = id;
            Name = name;
            AttributeList = attributeList;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CubeDimensionValue" /> class.
        /// </summary>
        /// <param name="id">The cube dimension value identifier.</param>
        /// <param name="name">The cube dimension value name.</param>
        /// <param name="attributeList">The attribute list.</param>
        /// <param name="code">The code.</param>
        public CubeDimensionValue(string id, string name, string attributeList, string code)
            : this(id, name, attributeList)
        {
            if (string.IsNullOrEmpty(code))
            {
                throw new ArgumentException("Value can't be null or empty.", "code");
            }

            Code = code;
        }

        #region IXmlSerializable implementation
        /// <summary>
        /// This method is reserved and should not be used.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Initializes new instance of the <see cref="CubeDimensionValue"/> from the specified <see cref="XElement"/>.
        /// </summary>
        public static CubeDimensionValue FromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Code is read separately because it is optional. A missing c attribute leaves it
            // null.
            var cubeDimensionValue = new CubeDimensionValue
                {
                    Id = element.GetAttributeValue(IdAttributeName),
                    Name = element.GetAttributeValue(NameAttributeName),
                    AttributeList = element.GetAttributeValue(AttributeListAttributeName),
                };
            var codeAttribute = element.Attribute(CodeAttributeName);
            cubeDimensionValue.Code = codeAttribute?.Value;

            // Only direct v children are taken here. Each recursive call collects its own
            // children, so the depth follows the XML.
            foreach (var v in element.Elements(RootElementName))
            {
                cubeDimensionValue.CubeDimensionValues.Add(FromXElement(v));
            }

            return cubeDimensionValue;
        }

        /// <summary>
        /// Reads object from xml.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Attributes are read first, while the reader is still on the start tag.
            Id = reader.GetAttribute(IdAttributeName);
            Name = reader.GetAttribute(NameAttributeName);
            AttributeList = reader.GetAttribute(AttributeListAttributeName);
            Code = reader.GetAttribute(CodeAttributeName);

            // A self-closing element has no children and no end tag to look for.
            if (!reader.IsEmptyElement)
            {
                reader.Read();
                while (reader.MoveToContent() != XmlNodeType.EndElement
                    || !reader.LocalName.Equals(RootElementName, StringComparison.Ordinal))
                {
                    if (reader.LocalName.Equals(RootElementName, StringComparison.Ordinal))
                    {
                        var child = new CubeDimensionValue();
                        child.ReadXml(reader);
                        CubeDimensionValues.Add(child);
                    }
                    else
                    {
                        reader.Read();
                    }
                }
            }

            // Moves past this value's end tag, or past the empty element, so the caller continues
            // at the next node.
            reader.Read();
        }

        /// <summary>
        /// Writes object as xml.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Id, name and attribute list are always written. Code is written only when not empty,
            // which matches FromXElement leaving it null when absent.
            writer.WriteAttributeString(IdAttributeName, Id);
            writer.WriteAttributeString(NameAttributeName, Name);
            if (!string.IsNullOrEmpty(Code))
            {
                writer.WriteAttributeString(CodeAttributeName, Code);
            }

            writer.WriteAttributeString(AttributeListAttributeName, AttributeList);
            // Children follow the attributes, each in its own v element, written recursively.
            foreach (var v in CubeDimensionValues)
            {
                writer.WriteStartElement(RootElementName);
                v.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        #endregion // IXmlSerializable implementation
    }
}
