/*
 * Reads and writes the sequence API response as XML. Both directions handle the shared header
 * first through ReadHeader or WriteHeader. After the header comes an output element holding a
 * modelElements list of modelElement items. Each item is read through ModelElement's own attribute
 * parsing, and the result is exposed as ModelElements.
 */
using ElvaVio.Common;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Represents system response for th Sequence API
    /// </summary>
    [XmlRoot("response")]
    public class SequenceResponse : XmlResponse, IXmlSerializable
    {
        private const string OutputElementName = "output";
        private const string ModelElementsCollectionElementName = "modelElements";
        private const string ModelElementName = "modelElement";

        /// <summary>
        /// Gets the model elements
        /// </summary>
        public IEnumerable<ModelElement> ModelElements { get; private set; }

        /// <summary>
        /// Gets the xml schema; always null.
        /// </summary>
        public XmlSchema GetSchema() => null;

        /// <summary>
        /// Read xml for getting the property values
        /// </summary>
        /// <param name="reader">xml reader</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // With no element content, the method returns before reading the header and
            // ModelElements stays null.
            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }
            this.ReadHeader(reader);

            // The checks run in order and advance the reader: the current element must be output,
            // and the first element inside it must be a non-empty modelElements. If either is
            // missing, or the list is self-closing, ModelElements stays null rather than becoming
            // an empty sequence.
            if (reader.MoveToContent() == XmlNodeType.Element
                && reader.LocalName.Equals(OutputElementName, StringComparison.Ordinal)
                && reader.Read()
                && reader.MoveToContent() == XmlNodeType.Element
                && reader.LocalName.Equals(ModelElementsCollectionElementName, StringComparison.Ordinal)
                && (!reader.IsEmptyElement))
            {
                List<ModelElement> modelElements = new List<ModelElement>();

                // Read moves past the previous node before each check, so the loop stops at the
                // first node that is not a modelElement element, such as the closing modelElements
                // tag.
                while (reader.Read() && reader.MoveToContent() == XmlNodeType.Element
                    && reader.LocalName.Equals(ModelElementName, StringComparison.Ordinal))
                {
                    modelElements.Add(reader.ToObject<ModelElement>(() => { return new ModelElement(); }));
                }

                ModelElements = modelElements;
            }
        }

        /// <summary>
        /// Write xml for saving the property values
        /// </summary>
        /// <param name="writer">xml writer</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            this.WriteHeader(writer);

            writer.WriteStartElement(OutputElementName);
            // Uses the same wrapper and item names that ReadXml looks for.
            writer.WriteEnumerable(ModelElements, ModelElementsCollectionElementName, ModelElementName);
            writer.WriteEndElement();
        }
    }
}
