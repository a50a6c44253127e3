/*
 * Reads and writes an effective date as attributes of one XML element: date, label, an optional
 * dynamic date id and a default flag. ReadXml turns the current node into an XElement and lets
 * FromXElement copy the attributes, so the same parsing serves callers that already hold an
 * element.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using static ElvaVio.Common.XmlExtensions;
using static ElvaVio.Common.LinqExtensions;

namespace ElvaVio.Planning.Client
{
    public class EffectiveDate : IXmlSerializable
    {
        private const string DateAttributeName = "date";
        private const string LabelAttributeName = "label";
        private const string DynamicDateIdAttributeName = "dynamicDateId";
        private const string IsDefaultAttributeName = "isDefault";

        public string DynamicDateId { get; private set; }

        public string Label { get; private set; }

        public string Date { get; private set; }

        public bool IsDefault { get; private set; }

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

            // XNode.ReadFrom consumes the whole current node, leaving the reader after it.
            FromXElement(XNode.ReadFrom(reader) as XElement);
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Date and Label are always written and must not be null, since XAttribute rejects a
            // null value. isDefault is passed only when true, as "true", and dynamicDateId only
            // when non-empty.
            writer.Write(new XAttribute(DateAttributeName, Date),
                new XAttribute(LabelAttributeName, Label),
                IsDefault ? new XAttribute(IsDefaultAttributeName, XmlConvert.ToString(IsDefault)) : null,
                !DynamicDateId.IsNullOrEmpty() ? new XAttribute(DynamicDateIdAttributeName, DynamicDateId) : null);
        }

        public void FromXElement(XElement element)
        {
            DynamicDateId = element.GetAttributeValue(DynamicDateIdAttributeName);
            Date = element.GetAttributeValue(DateAttributeName);
            Label = element.GetAttributeValue(LabelAttributeName);
            IsDefault = element.GetAttributeValue(IsDefaultAttributeName, false);
        }
    }
}
