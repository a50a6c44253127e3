/*
 * Carries one copied cell's definition (its location plus either criteria or a label) and
 * round-trips it through XML. WriteXml puts the book name, sheet key, sheet name, row and column
 * on the current element as attributes, then wraps the criteria or label in a child element named
 * after it. ReadXml rebuilds the location from those attributes and hands a matching child element
 * to ReportCriteria.ReadXml or ReportLabel.ReadXml. Both methods depend on the same name
 * constants. A cell written with no content gets no child element and reads back with IsEmpty
 * true.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// The definition copied from one cell: its location and its criteria or label, or neither
    /// for an empty cell. Written and read as XML as part of <see cref="CopyDefinitionInfo"/>.
    /// </summary>
    public class ReportPartContent : IXmlSerializable
    {
        /// <summary>
        /// Changing any of these names changes the XML format, so ReadXml and WriteXml must keep
        /// sharing them.
        /// </summary>
        private const string BookNameAttributeName = "book";
        private const string SheetKeyAttributeName = "sheetKey";
        private const string SheetNameAttributeName = "sheetName";
        private const string RowAttributeName = "row";
        private const string ColumnAttributeName = "column";
        private const string CriteriaElementName = "criteria";
        private const string LabelElementName = "label";

        /// <summary>
        /// Used when reading from XML.
        /// </summary>
        public ReportPartContent()
        {
        }

        /// <summary>
        /// A location alone stands for an empty cell; the other two constructors chain here so the
        /// location is checked before the content.
        /// </summary>
        public ReportPartContent(ILocationInfo locationInfo)
        {
            LocationInfo = Throw.IfNull(locationInfo, nameof(locationInfo));
        }

        public ReportPartContent(ILocationInfo locationInfo, ReportCriteria criteria)
            : this(locationInfo)
        {
            Criteria = Throw.IfNull(criteria, nameof(criteria));
        }

        public ReportPartContent(ILocationInfo locationInfo, ReportLabel label)
            : this(locationInfo)
        {
            Label = Throw.IfNull(label, nameof(label));
        }

        public ILocationInfo LocationInfo { get; private set; }

        public ReportCriteria Criteria { get; private set; }

        public ReportLabel Label { get; private set; }

        /// <summary>
        /// True when the cell had neither criteria nor a label.
        /// </summary>
        public bool IsEmpty => Criteria == null && Label == null;

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the location from the attributes of the current element and the content from its
        /// child element, and consumes the element including its end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // A missing sheetKey attribute falls back to Guid.Empty, but a present, malformed one
            // makes Guid.Parse throw a FormatException.
            var sheetKey = Guid.Parse(reader.GetAttribute(SheetKeyAttributeName) ?? Guid.Empty.ToString());
            var sheetInfo = new SheetInfo(sheetKey, reader.GetAttribute(SheetNameAttributeName));
            var cellAddress = new CellAddress(reader.GetAttributeValue<int>(RowAttributeName), reader.GetAttributeValue<int>(ColumnAttributeName));
            LocationInfo = LocationHelper.GetLocationInfo(reader.GetAttribute(BookNameAttributeName), sheetInfo, cellAddress);

            // A self-closing element has no children and no end tag, so one Read moves past it and
            // ReadStartElement or ReadEndElement would fail.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.ReadStartElement();
            reader.MoveToContent();

            // Walks the children until the element's end tag; the None test stops at the end of
            // input. Unknown children are skipped, and if both a criteria and a label child occur,
            // both properties are set.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == CriteriaElementName)
                {
                    Criteria = new ReportCriteria();
                    Criteria.ReadXml(reader);
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.LocalName == LabelElementName)
                {
                    Label = new ReportLabel();
                    Label.ReadXml(reader);
                }
                else
                {
                    reader.Skip();
                }

                // Skips whitespace and comments so the loop test sees the next element or the end
                // tag.
                reader.MoveToContent();
            }

            // Consumes the end tag, leaving the reader after this element for the caller.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the location as attributes of the current element and the content as a child
        /// element named after it.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // LocationInfo must be set here, either by a location constructor or by an earlier
            // ReadXml.
            var cellAddress = LocationInfo.GetCellAddress();
            var sheetInfo = LocationInfo.GetSheetInfo();
            // The book name is taken from a cell location, direct or wrapped in a
            // CellReferenceLocationInfo; other location kinds write an empty book name.
            var cellLocationInfo = (LocationInfo as CellReferenceLocationInfo)?.CellLocationInfo ?? LocationInfo as CellLocationInfo;
            writer.WriteAttributeString(BookNameAttributeName, cellLocationInfo?.BookLocationInfo?.BookName ?? string.Empty);
            writer.WriteAttributeString(SheetKeyAttributeName, (sheetInfo?.SheetKey ?? Guid.Empty).ToString());
            writer.WriteAttributeString(SheetNameAttributeName, sheetInfo?.SheetName ?? string.Empty);
            // XmlConvert writes the numbers independent of the current culture.
            writer.WriteAttributeString(RowAttributeName, XmlConvert.ToString(cellAddress.Row));
            writer.WriteAttributeString(ColumnAttributeName, XmlConvert.ToString(cellAddress.Column));

            // Criteria wins when both are set; the element name chosen below follows the same
            // test, so name and content stay paired.
            IXmlSerializable content = (IXmlSerializable)Criteria ?? Label;
            if (content != null)
            {
                writer.WriteStartElement(Criteria != null ? CriteriaElementName : LabelElementName);
                content.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
