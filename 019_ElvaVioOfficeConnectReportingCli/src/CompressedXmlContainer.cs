using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO.Compression;
using System.IO;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Windows.Configuration;
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// Use this class to serialize objects to xml with compression.
    /// Example:
    /// T data = new T();
    /// // serialize
    /// CompressedXmlContainer<T> container = new CompressedXmlContainer<T>(data);
    /// XmlSerializer serializer = new XmlSerializer(typeof(CompressedXmlContainer<T>));
    /// StringBuilder stringBuilder = new StringBuilder();
    /// XmlWriter xmlWriter = xmlWriter = XmlWriter.Create(stringBuilder);
    /// serializer.Serialize(xmlWriter, container);
    /// xmlWriter.Close();
    /// string xmlString = stringBuilder.ToString();
    /// // deserialize xmlString...
    /// </summary>
    [Serializable]
    [XmlRoot("AdaptiveCompressedXml")]
    public class CompressedXmlContainer<T> : IXmlSerializable where T : class, new()
    {
        /// <summary>
        /// Default constructor for XmlSerializer
        /// </summary>
        public CompressedXmlContainer()
        {}

        /// <summary>
        /// Constructor with content parameter
        /// </summary>
        /// <param name="content"></param>
        public CompressedXmlContainer(T content)
        {
            // Null is rejected because WriteXml would otherwise serialize a null Content.
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }
            
            Content = content;
        }

        public T Content { get; private set; }
        
        /// <summary>
        /// Marked NonSerialized so binary serialization skips the serializer instance; it is
        /// rebuilt by the field initializer in every constructor.
        /// </summary>
        [NonSerialized]
        private readonly XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

        /// <summary>
        /// This is called by xml serializer...
        /// Not user defined code..
        /// </summary>
        /// <returns></returns>
        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// This is called by xml serializer...
        /// Not user defined code..
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Consumes the container's start element so the reader is positioned on the binary
            // payload.
            reader.ReadStartElement();

            // The element content is read as a binary value stream holding GZip data, which is
            // decompressed and then deserialized as XML of T.
            using (XmlBinaryValueStream valueStream = new XmlBinaryValueStream(reader))
            {
                // decompress
                using (GZipStream stream = new GZipStream(valueStream, CompressionMode.Decompress))
                {
                    // deserialize
                    Content = Xml.DeserializeData<T>(stream);
                }
            }

            // After the payload the reader may still be on the content or already on the end
            // element; either way the end element is consumed so it is left after this container.
            if (reader.NodeType != XmlNodeType.EndElement)
                reader.Read();    // Read again if reader didn't go to new element yet
            reader.ReadEndElement();
        }

        /// <summary>
        /// This is called by xml serializer...
        /// Not user defined code..
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // For debugging, it is helpful to have the xml version that gets
            // uploaded.
            var root = ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.DebugDefinitionOutputPath);
            // The debug copy is written only when debug features are enabled and the configured
            // folder already exists. It is uncompressed and indented, under a random file name.
            if (ApplicationRegistry.GetBooleanValue(ApplicationRegistry.Entry.EnableDebugFeatures) && !string.IsNullOrEmpty(root) && System.IO.Directory.Exists(root))
            {
                var excelPath = System.IO.Path.ChangeExtension(System.IO.Path.Combine(root, System.IO.Path.GetRandomFileName()), ".xml");
                var settings = new XmlWriterSettings();
                settings.Indent = true;
                using (XmlWriter tempWriter = XmlWriter.Create(excelPath, settings))
                {
                    xmlSerializer.Serialize(tempWriter, Content);
                }
            }

            // The compressed payload is written as binary element content. GZipStream must be
            // disposed before the value stream so the final GZip block is flushed.
            using (XmlBinaryValueStream valueStream = new XmlBinaryValueStream(writer))
            {
                // compress
                using (GZipStream stream = new GZipStream(valueStream, CompressionMode.Compress))
                {
                    // serialize
                    xmlSerializer.Serialize(stream, Content);
                }
            }
        }

        #endregion
    }
}
