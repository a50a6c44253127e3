/*
 * Wraps one IXmlSerializable content object in an element with an id attribute and stores the
 * content gzip-compressed inside that element. On write, an optional content writer first receives
 * the content; then the id attribute is written, and Xml.SerializeData streams the content through
 * a GZipStream into an XmlBinaryValueStream over the XML writer. ReadXml reverses this: it reads
 * the id, decompresses the element body back into a new T, and leaves the reader past the closing
 * tag.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System;
    using System.IO.Compression;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;

    /// <summary>
    /// Adaptive compressed Xml container for serializing document data. Compression and decompression
    /// occur in the getters and setters of serialization.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = CustomXmlElementNames.CompressedXmlElementName)]
    public class CompressedXmlContainer<T> : IXmlSerializable
        where T : class, IXmlSerializable, new()
    {
        /// <summary>
        /// Null when the instance comes from the parameterless constructor, as it does during
        /// deserialization, which is why WriteXml calls it with ?.
        /// </summary>
        [NonSerialized]
        private readonly IContentWriter<T> contentWriter;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the instance before
        /// ReadXml fills Id and Content.
        /// </summary>
        public CompressedXmlContainer()
        {

        }

        /// <summary>
        /// id must be non-empty and content non-null, but contentWriter may be null.
        /// </summary>
        public CompressedXmlContainer(string id, T content, IContentWriter<T> contentWriter)
        {
            Id = Throw.IfNullOrEmpty(id, nameof(id));
            Content = Throw.IfNull(content, nameof(content));
            this.contentWriter = contentWriter;
        }

        public T Content { get; private set; }

        public string Id { get; private set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // The attribute has to be read before ReadStartElement, because attributes are only
            // reachable while the reader sits on the start element.
            Id = reader.GetAttribute(CustomXmlElementNames.CompressedXmlIdAttributeName);
            reader.ReadStartElement();
            using (var binaryValueStream = new XmlBinaryValueStream(reader))
            {
                // Nesting the usings disposes the GZipStream before the stream it reads from.
                using (var gzip = new GZipStream(binaryValueStream, CompressionMode.Decompress))
                {
                    Content = Xml.DeserializeData<T>(gzip);
                }
            }

            // Consumes whatever follows the compressed payload and then the closing tag so the
            // reader ends past this element.
            if (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.Read();
                reader.ReadEndElement();
            }
            else
            {
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // The content writer sees the content before it is compressed, and is skipped when
            // none was given.
            contentWriter?.Write(Content);

            // XmlWriter only accepts attributes before any element content, so the id must precede
            // the compressed body.
            writer.WriteAttributeString(CustomXmlElementNames.CompressedXmlIdAttributeName, Id);
            using (var binaryValueStream = new XmlBinaryValueStream(writer))
            {
                // Disposing the GZipStream flushes its final compressed block into the binary
                // stream before that stream is disposed. The surrounding element tags are written
                // by the caller of WriteXml.
                using (var gzip = new GZipStream(binaryValueStream, CompressionMode.Compress))
                {
                    Xml.SerializeData(gzip, Content);
                }
            }
        }
    }
}
