using ElvaVio.Common;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Represents modelElement returned in model element sequence numbers API.
    /// </summary>
    public class ModelElement : IXmlSerializable
    {
        /// <summary>
        /// Both the reader and the writer use these names, so a change to one changes the wire
        /// format in both directions.
        /// </summary>
        private const string IdAttribtueName = "id";
        private const string SequenceNumberAttributeName = "seqNo";
        private const string EntityTypeIdAttributeName = "type";

        /// <summary>
        /// Gets the id of model element
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the sequence number of model element
        /// </summary>
        public int SequenceNumber { get; private set; }

        /// <summary>
        /// Gets the type of model element
        /// </summary>
        public ModelElementType EntityType { get; private set; }

        /// <summary>
        /// Default ctor
        /// </summary>
        public ModelElement()
        {
        }

        /// <summary>
        /// Paramenterized ctor
        /// </summary>
        /// <param name="id">id of model element</param>
        /// <param name="sequenceNumber">seq number of model element</param>
        public ModelElement(string id, int sequenceNumber)
        {
            // EntityType is not set here and keeps the enum's default value, which WriteXml still
            // writes as the type attribute.
            Id = id;
            SequenceNumber = sequenceNumber;
        }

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
            if(reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // If the reader is not on an element, the properties keep their current values and
            // nothing is consumed.
            if(reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }

            Id = reader.GetAttribute(IdAttribtueName);
            // The attribute is read as an int, so a missing or non-numeric seqNo is handled by
            // GetAttributeValue's own rules, not by this class.
            SequenceNumber = reader.GetAttributeValue<int>(SequenceNumberAttributeName);
            EntityType = ModelElementTypeExtensions.FromStringValue(reader.GetAttribute(EntityTypeIdAttributeName));
        }

        /// <summary>
        /// Write xml for saving the property values
        /// </summary>
        /// <param name="writer">xml writer</param>
        public void WriteXml(XmlWriter writer)
        {
            if(writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Only attributes are written, so the caller must already have opened the modelElement
            // element.
            writer.WriteAttributeString(IdAttribtueName, Id);
            writer.WriteAttributeString(SequenceNumberAttributeName, XmlConvert.ToString(SequenceNumber));
            writer.WriteAttributeString(EntityTypeIdAttributeName, EntityType.ToStringValue());
        }
    }
}
