using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// Defines a Tickle Response
    /// </summary>
    [XmlRoot("response")]
    public class TickleResponse : XmlResponse, IXmlSerializable
    {
        private const string TickleResultElementName = "tickleResult";

        /// <summary>
        /// Gets the Tickle Output
        /// </summary>
        public string Output { get; private set; }

        /// <summary>
        /// Gets a value indicating the Tickle success
        /// </summary>
        public bool Result
        {
            get
            {
                // Only the text "tickleOk", in any letter case, counts as success. A null or
                // missing output is failure.
                return !string.IsNullOrEmpty(this.Output) && this.Output.Equals("tickleOk",
                            StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Auto Generated from XmlSchemaProviderAttribute, Code shouldn't have to change
        /// </summary>
        /// <returns>Null as there is no Schemas folder for this class</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TickleResponse"/> class.
        /// </summary>
        internal TickleResponse()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TickleResponse"/> class.
        /// </summary>
        /// <param name="output">tickle output message</param>
        public TickleResponse(string output)
        {
            this.Output = output;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TickleResponse"/> class.
        /// </summary>
        /// <param name="output">The tickle output message</param>
        /// <param name="success">true if tickle action is successful, false otherwise</param>
        public TickleResponse(string output, bool success)
            : base(success)
        {
            this.Output = output;
        }

        /// <summary>
        /// Reads Response Packet from Reader Stream into Member Variables
        /// </summary>
        /// <param name="reader">XmlReader object to read from</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // check if cursor is at the beginning of an element. if it is not, return
            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }

            // The header must be read first so that the reader reaches the output element.
            this.ReadHeader(reader);

            reader.MoveToContent();

            if (reader.LocalName.Equals(XmlResponse.OutputElementName))
            {
                // ReadFrom consumes the whole output element, so the reader moves past it.
                var element = XNode.ReadFrom(reader) as XElement;

                var resultElement = element.Element(TickleResponse.TickleResultElementName);

                if (resultElement != null)
                {
                    this.Output = resultElement.Value;
                }
            }
        }

        /// <summary>
        /// Writes a XML Stream to the XmlWriter
        /// </summary>
        /// <param name="writer">XmlWriter object to write</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            this.WriteHeader(writer);

            // An empty Output writes no output element. It reads back as null, so Result stays
            // false.
            if (!string.IsNullOrEmpty(this.Output))
            {
                writer.WriteStartElement(XmlResponse.OutputElementName);

                writer.WriteStartElement(TickleResponse.TickleResultElementName);
                writer.WriteValue(this.Output);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }
}
