/*
 * Base for column items that share code, title, split, text-selector, read-only and hidden
 * attributes and serialize them as XML attributes. Reading and writing each handle the shared
 * attributes first and then call the derived class's InitializeItemFromXElement or WriteItemXml
 * for its own content. ReadXml also rejects any element whose name differs from the derived
 * RootElementName.
 */
namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    public abstract class ColumnItem : IXmlSerializable
    {
        private const string CodeAttributeName = "code";
        private const string IdAttributeName = "id";
        private const string IsSplittableAttributeName = "is-splitable";
        private const string TitleAttributeName = "title";
        private const string TextSelectorAttributeName = "textSelector";
        private const string ReadOnlyAttributeName = "read-only";
        private const string HiddenColumnAttributeName = "hidden-column";
        
        public string Code { get; private set; }

        public string Title { get; private set; }

        public bool CanSplit { get; private set; }

        public bool IsTextSelector { get; private set; }

        public bool IsReadOnly { get; private set; }

        public bool IsHiddenColumn { get; private set; }

        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // The whole element is consumed from the reader before any attribute is read, so the
            // reader is left positioned after it.
            var element = XNode.ReadFrom(reader) as XElement;
            XmlExtensions.AssertName(element, RootElementName);
            InitializeFromXElement(this, element);
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteAttributeString(CodeAttributeName, Code);
            writer.WriteAttributeString(IsSplittableAttributeName, XmlConvert.ToString(CanSplit));
            writer.WriteAttributeString(TitleAttributeName, Title);
            writer.WriteAttributeString(TextSelectorAttributeName, XmlConvert.ToString(IsTextSelector));
            writer.WriteAttributeString(ReadOnlyAttributeName, XmlConvert.ToString(IsReadOnly));
            // The hidden flag is written only when true. A missing attribute reads back as false,
            // so omitting it keeps the value on a round trip.
            if (IsHiddenColumn)
            {
                writer.WriteAttributeString(HiddenColumnAttributeName, XmlConvert.ToString(IsHiddenColumn));
            }

            // Derived content is written after the shared attributes, so WriteItemXml can still
            // add attributes of its own before writing any child elements.
            WriteItemXml(writer);
        }
        #endregion // IXmlSerializable Members

        /// <summary>
        /// Gets the root element name of the column item.
        /// </summary>
        public abstract string RootElementName
        {
            get;
        }

        /// <summary>
        /// Initializes new instance of the column item from the specified <see cref="XElement"/>.
        /// </summary>
        internal static void InitializeFromXElement(ColumnItem item, XElement element)
        {
            // Code and Title become null when their attributes are absent, and the boolean flags
            // default to false, matching what WriteXml omits.
            item.Code = element.Attribute(CodeAttributeName)?.Value;
            item.CanSplit = element.GetAttributeValue(IsSplittableAttributeName, false);
            item.Title = element.Attribute(TitleAttributeName)?.Value;
            item.IsTextSelector = element.GetAttributeValue(TextSelectorAttributeName, false);
            item.IsReadOnly = element.GetAttributeValue(ReadOnlyAttributeName, false);
            item.IsHiddenColumn = element.GetAttributeValue(HiddenColumnAttributeName, false);
            // Shared properties are set before the derived hook runs, so
            // InitializeItemFromXElement can already read them.
            item.InitializeItemFromXElement(element);
        }

        /// <summary>
        /// Initializes the new instance of the column item from the specified <see cref="XElement"/>.
        /// </summary>
        protected abstract void InitializeItemFromXElement(XElement element);

        /// <summary>
        /// Writes column item specific information in xml format to the specified <paramref name="writer"/>.
        /// </summary>
        protected abstract void WriteItemXml(XmlWriter writer);
    }
}
