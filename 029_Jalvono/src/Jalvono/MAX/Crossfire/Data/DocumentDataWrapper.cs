/*
 * Stores a DocumentData folio inside XML as a GZip-compressed copy of its own XML serialization,
 * and reads it back. FromStream and WriteToFile run XmlSerializer over DocumentDataWrapper<T>,
 * which hands control to its ReadXml and WriteXml because the class implements IXmlSerializable.
 * WriteXml writes an identifier element and then a CompressedFolio element holding the compressed
 * folio. ReadXml skips ahead to that element and inflates its content back into Folio, so the two
 * must keep the same element names and nesting.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Windows.Configuration;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.IO.Compression;

namespace Jalvono.MAX.Crossfire.Data
{
    public static class DocumentDataWrapper
    {
        /// <summary>
        /// This function will attempt to deserialize the passed stream to a valid instance of <see cref="DocumentDataWrapper"/> and return it.
        /// </summary>
        /// <param name="stream">The stream to deserialize.</param>
        /// <returns>A valid instance of <see cref="DocumentDataWrapper"/>.</returns>
        /// <exception cref="ReportDefinitionFormatException">Thrown if an incompatible document was found.</exception>
        public static DocumentDataWrapper<T> FromStream<T>(Stream stream) where T : DocumentData
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentDataWrapper<T>));

                Logger.WriteVerbose("Deserializing content from custom stream.");

                return serializer.Deserialize(stream) as DocumentDataWrapper<T>;
            }
            catch (InvalidOperationException ioe)
            {
                // Only a ReportDefinitionFormatException found through Unwrap is logged and
                // rethrown as a fresh ReportDefinitionFormatException. Every other serializer
                // failure is rethrown unchanged.
                if (ioe.Unwrap<ReportDefinitionFormatException>() != null)
                {
                    Logger.LogException(ioe);
                    throw new ReportDefinitionFormatException();
                }

                throw;
            }
        }
    }

    [Serializable]
    [XmlRoot("DocumentDataWrapper")]
    public class DocumentDataWrapper<T>: IXmlSerializable where T : DocumentData
    {
        #region Constants
        private const string folioIdentifierElementName = "FolioIdentifier";
        private const string compressedFolioElementName = "CompressedFolio";
        private const int bufferSize = 4096;
        private const string folioIdentifier = "www.folio.example/DD/V1";
        #endregion

        #region Properties
        /// <summary>
        /// Set through the public constructor when writing, or by ReadXml when reading.
        /// </summary>
        public T Folio { get; private set; }
        #endregion

        #region Constructor
        public DocumentDataWrapper(T data)
        {
            if (data == null) { throw new ArgumentNullException(nameof(data)); }

            this.Folio = data;
        }

        /// <summary>
        /// Gives deserialization an empty instance for ReadXml to fill.
        /// </summary>
        private DocumentDataWrapper() { }
        #endregion

        #region Methods

        
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returning null is the usual IXmlSerializable answer when no schema is supplied.
            return null;
        }


        public void ReadXml(XmlReader reader)
        {
            if (reader == null) { throw new ArgumentNullException(nameof(reader)); }

            // The FolioIdentifier element is skipped here and its value is never checked.
            reader.ReadToFollowing(compressedFolioElementName);            
            // Steps inside CompressedFolio so the value stream starts at the compressed content.
            reader.ReadStartElement();

            using (var valueStream = new XmlBinaryValueStream(reader))
            {
                using (var stream = new GZipStream(valueStream, CompressionMode.Decompress))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    // IgnoreWhitespace is false so whitespace inside the folio's own XML is kept.
                    this.Folio = serializer.Deserialize(XmlReader.Create(stream, new XmlReaderSettings {IgnoreWhitespace = false})) as T;
                }
            }
            
            //cuz the above serializer already went one line past the end tag of the document data block (for some reason)
            if (reader.NodeType != XmlNodeType.EndElement) { reader.Read(); }
            else { reader.ReadEndElement(); }
            // Closes the wrapper element that the outer serializer opened for this object.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null) { throw new ArgumentNullException(nameof(writer)); }

            writer.WriteElementString(folioIdentifierElementName, folioIdentifier);

            writer.WriteStartElement(compressedFolioElementName);

            // When debug features are enabled and the folder exists, an uncompressed copy of the
            // folio is also written there under a random .xml name. A missing folder just skips
            // this step.
            var debugFolderPath = ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.DebugDefinitionOutputPath);
            if (ApplicationRegistry.GetBooleanValue(ApplicationRegistry.Entry.EnableDebugFeatures) &&
                !String.IsNullOrEmpty((debugFolderPath)) && Directory.Exists(debugFolderPath))
            {                
                using (var fileStream = new FileStream(Path.ChangeExtension(Path.Combine(debugFolderPath, Path.GetRandomFileName()), ".xml"), FileMode.OpenOrCreate,         FileAccess.Write))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));

                    serializer.Serialize(fileStream, this.Folio);
                }
            }

            using (var valueStream = new XmlBinaryValueStream(writer))
            {
                // The GZipStream is nested inside the value stream, so it is disposed first and
                // its compressed data is flushed before the value stream closes.
                using (var stream = new GZipStream(valueStream, CompressionMode.Compress))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(stream, this.Folio);
                }
            }
            
            // Runs only after both streams are disposed, so all compressed data lies inside
            // CompressedFolio.
            writer.WriteEndElement();
        }

        public void WriteToFile(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            { throw new ArgumentException("Value can't be null or empty.", nameof(filePath)); }
            
            Logger.WriteVerbose("Serializing custom data to XML file.");

            // FileMode.Create overwrites any existing file at this path.
            using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentDataWrapper<T>));

                // Serializing the wrapper itself goes through WriteXml, so the file holds the
                // identifier and the compressed folio rather than plain folio XML.
                serializer.Serialize(fileStream, this);
            }
        }
        #endregion
    }
}
