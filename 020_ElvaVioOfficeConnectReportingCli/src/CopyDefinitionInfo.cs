/*
 * Serializes copied or cut report definitions, along with a width and height, to and from XML
 * through IXmlSerializable. WriteXml writes the three values as attributes on the current element,
 * then a definitions element with one definition child per item, each filled by the item's own
 * WriteXml. ReadXml reads the attributes back and then scans the child elements, taking the
 * definitions collection and skipping anything else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    [XmlRoot("CopyDefinitionInfo")]
    public class CopyDefinitionInfo : IXmlSerializable
    {
        private const string IsCutOperationAttributeName = "isCutOperation";
        private const string WidthAttributeName = "width";
        private const string HeightAttributeName = "height";
        private const string ReportDefinitionsElementName = "definitions";
        private const string ReportDefinitionElementName = "definition";

        public bool IsCutOperation { get; set; }
        public IEnumerable<ReportPartContent> ReportDefinitions { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public XmlSchema GetSchema()
        {
            //No schema available
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // The attributes have to be read before ReadStartElement, which moves the reader past
            // the root element's start tag.
            IsCutOperation = reader.GetAttributeValue<bool>(IsCutOperationAttributeName);
            Width = reader.GetAttributeValue<int>(WidthAttributeName);
            Height = reader.GetAttributeValue<int>(HeightAttributeName);

            reader.ReadStartElement();
            reader.MoveToContent();

            // The loop stops at the root's end tag or at the end of input, and every unknown
            // element or non-element node is skipped. If no definitions element appears,
            // ReportDefinitions keeps whatever value it had before.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string localName = reader.LocalName;

                    if (localName == ReportDefinitionsElementName)
                    {
                        ReportDefinitions = reader.GetCollection<ReportPartContent>(ReportDefinitionElementName).ToArray();
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
                else
                {
                    reader.Skip();
                }
            }

            // Consumes the root's end tag, so the caller's reader is left after this element.
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.Write(
                new XAttribute(IsCutOperationAttributeName, XmlConvert.ToString(IsCutOperation)),
                new XAttribute(WidthAttributeName, XmlConvert.ToString(Width)),
                new XAttribute(HeightAttributeName, XmlConvert.ToString(Height))
            );

            WriteReportDefinitions(writer);
        }

        private void WriteReportDefinitions(XmlWriter writer)
        {
            writer.WriteStartElement(ReportDefinitionsElementName);

            // ReportDefinitions must be set before writing. A null entry still produces an empty
            // definition element, so the number of written elements matches the collection.
            foreach (var item in ReportDefinitions)
            {
                writer.WriteStartElement(ReportDefinitionElementName);
                item?.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }
}
