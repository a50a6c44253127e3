using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Represents system response for th Time API
    /// </summary>
    [XmlRoot("response")]
    public class TimeResponse : XmlResponse, IXmlSerializable
    {
        private const string OutputElementName = "output";

        /// <summary>
        /// Gets the time response.
        /// </summary>
        public TimeOutput Output { get; internal set; } = new TimeOutput();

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

            // If the reader is not on an element, Output keeps the empty TimeOutput it was created
            // with.
            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }
            ReadHeader(reader);

            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName.Equals(OutputElementName, StringComparison.OrdinalIgnoreCase))
            {
                // This steps inside output so that TimeOutput's ReadXml starts at the time
                // element.
                reader.Read();
                Output = reader.ToObject<TimeOutput>(() => { return new TimeOutput(); });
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
            WriteHeader(writer);

            writer.WriteStartElement(OutputElementName);
            // Output must not be null. Only the internal setter can replace it, and its
            // initializer sets it to a new TimeOutput.
            Output.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
