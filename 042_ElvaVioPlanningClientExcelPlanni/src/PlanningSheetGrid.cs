/*
 * Converts a planning sheet grid between its XML form and typed properties, either by streaming
 * through an XmlReader in ReadXml or from an already loaded XElement through FromXElement. Both
 * paths recognise the same sections: the formula list, cell notes, left, middle and right column
 * lists, Header attributes, Body, and the Par/P column id list. A section that is absent leaves
 * its property null. WriteXml emits those sections inside an element the caller has already opened
 * and skips null or empty ones. ReadXml dispatches on element names, so it accepts the sections in
 * any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// Defines an Excel Planning Sheet Grid result
    /// </summary>
    public class PlanningSheetGrid : IXmlSerializable
    {
        /// <summary>
        /// Checked when ReadXml starts and when it stops, with ordinal comparison, so case must
        /// match exactly.
        /// </summary>
        private const string RootElementName = "Grid";

        private const string FormulaCollectionElementName = "fv";
        private const string FormulaElementName = "fx";

        private const string CellNoteCollectionElement = "cns";
        private const string CellNoteElementName = "cn";

        private const string LeftColumnsCollectionElementName = "LeftCols";
        private const string RightColumnsCollectionElementName = "RightCols";
        private const string ColumnsCollectionElementName = "Cols";
        private const string ColumnElementName = "C";
        private const string ColumnNameAttributeName = "Name";
        /// <summary>
        /// Value of a column's Name attribute that CreateColumnsCollection leaves out.
        /// </summary>
        private const string CounterColumnName = "rn";

        private const string HeaderElementName = "Header";

        private const string BodyElementName = "Body";

        private const string ParElementName = "Par";
        private const string PElementName = "P";
        /// <summary>
        /// Attribute of P that holds the column ids joined by commas.
        /// </summary>
        private const string ListAttributeName = "List";

        /// <summary>
        /// Gets the Tables Formula Collection
        /// </summary>
        public IEnumerable<Formula> Formulas { get; private set; }

        /// <summary>
        /// Gets the Table Cell Notes Collection
        /// </summary>
        public IEnumerable<CellNote> CellNotes { get; private set; }

        /// <summary>
        /// Gets the Left Columns Collection
        /// </summary>
        public IEnumerable<ViewColumn> LeftColumns { get; private set; }

        /// <summary>
        /// Gets the Columns Collection
        /// </summary>
        public IEnumerable<ViewColumn> Columns { get; private set; }

        /// <summary>
        /// Gets the Right Columns Collection
        /// </summary>
        public IEnumerable<ViewColumn> RightColumns { get; private set; }

        /// <summary>
        /// Gets the Header String Collection
        /// </summary>
        public IReadOnlyDictionary<string, string> Headers { get; private set; }

        /// <summary>
        /// Gets the Grid Body
        /// </summary>
        public GridBody Body { get; private set; }

        /// <summary>
        /// Gets the Column Ids Collection
        /// </summary>
        public IEnumerable<string> ColumnIds { get; private set; }

        /// <summary>
        /// Auto generated method from XmlSchemaProviderAttribute, Code shouldn't have to change
        /// </summary>
        /// <returns>Null since no Schema folder exists</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Parses a Response Packet Element to Create an Excel Planning Sheet Result Object
        /// </summary>
        /// <param name="element">XElement to parse</param>
        /// <returns>ExcelPlanningSheetResult object created</returns>
        public static PlanningSheetGrid FromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            var result = new PlanningSheetGrid();
            InitializeFromXElement(result, element);
            return result;
        }

        /// <summary>
        /// Reads Response Packet from Reader Stream into Member Variables
        /// </summary>
        /// <param name="reader">Xml Data Stream</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToContent();
            // If the reader is not on a Grid start tag, or Grid is self-closing, one node is
            // consumed and every property stays null, so the caller still moves forward.
            if (!reader.Name.Equals(PlanningSheetGrid.RootElementName, StringComparison.Ordinal) ||
                reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            // Walks every node inside Grid until Grid's own end tag. On the first pass the reader
            // sits on Grid's start tag, which matches no case and falls through to the shared Read
            // that steps inside.
            while (reader.MoveToContent() != XmlNodeType.EndElement ||
                !reader.LocalName.Equals(PlanningSheetGrid.RootElementName, StringComparison.Ordinal))
            {
                switch (reader.LocalName)
                {
                    // continue skips the shared Read at the bottom, so these branches rely on
                    // GetCollection to move the reader past the collection; if it left the reader
                    // in place, the loop would match the same element again.
                    case PlanningSheetGrid.FormulaCollectionElementName:
                        this.Formulas = reader.GetCollection<Formula>(PlanningSheetGrid.FormulaElementName).ToList();
                        continue;
                    case PlanningSheetGrid.CellNoteCollectionElement:
                        this.CellNotes = reader.GetCollection<CellNote>(PlanningSheetGrid.CellNoteElementName).ToList();
                        continue;
                    case PlanningSheetGrid.LeftColumnsCollectionElementName:
                        this.LeftColumns = reader.GetCollection<ViewColumn>(PlanningSheetGrid.ColumnElementName).ToList();
                        continue;
                    case PlanningSheetGrid.ColumnsCollectionElementName:
                        this.Columns = reader.GetCollection<ViewColumn>(PlanningSheetGrid.ColumnElementName).ToList();
                        continue;
                    case PlanningSheetGrid.RightColumnsCollectionElementName:
                        this.RightColumns = reader.GetCollection<ViewColumn>(PlanningSheetGrid.ColumnElementName).ToList();
                        continue;
                    case PlanningSheetGrid.HeaderElementName:
                        var headers = new Dictionary<string, string>();
                        // MoveToNextAttribute leaves the reader on Header's attributes, and the
                        // break then reaches the shared Read, which moves on from the last
                        // attribute to the node after the Header tag. Keys are the attributes'
                        // qualified names.
                        while (reader.MoveToNextAttribute())
                        {
                            headers.Add(reader.Name, reader.Value);
                        }

                        this.Headers = headers;
                        break;
                    case PlanningSheetGrid.BodyElementName:
                        // GridBody.ReadXml receives the reader on the Body start tag and, because
                        // this branch continues, is relied on to leave it past Body.
                        this.Body = new GridBody();
                        this.Body.ReadXml(reader);
                        continue;
                    case PlanningSheetGrid.ParElementName:
                        // ReadPElement leaves the reader on Par's end tag, or inside Par. The
                        // shared Read then steps past it. An empty Par is already passed.
                        var parIsEmpty = reader.IsEmptyElement;
                        this.ColumnIds = ReadPElement(reader);
                        if (parIsEmpty)
                        {
                            continue;
                        }

                        break;
                }

                // Nodes that match no case are stepped over one at a time and ignored rather than
                // rejected. These include unknown elements, their text and children, end tags and
                // whitespace.
                reader.Read();
            }

            // Consumes Grid's end tag so the caller's reader is left on the following node.
            reader.Read();
        }

        /// <summary>
        /// Writes Object Data to XmlWriter Stream
        /// </summary>
        /// <param name="writer">XmlWriter object to write to</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Par is written first and only when ColumnIds is not null. For ids "10" and "20",
            // List becomes "10,20". An id that contains a comma would come back as two ids after
            // reading.
            if (this.ColumnIds != null)
            {
                writer.WriteStartElement(PlanningSheetGrid.ParElementName);
                writer.WriteStartElement(PlanningSheetGrid.PElementName);
                writer.WriteAttributeString(PlanningSheetGrid.ListAttributeName, string.Join(",", this.ColumnIds));
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            // Null or empty collections are not written, so after a round trip through ReadXml an
            // empty collection comes back as null.
            if (!this.Formulas.IsNullOrEmpty())
            {
                writer.WriteEnumerable(this.Formulas, PlanningSheetGrid.FormulaCollectionElementName, PlanningSheetGrid.FormulaElementName);
            }

            if (!this.CellNotes.IsNullOrEmpty())
            {
                writer.WriteEnumerable(this.CellNotes, PlanningSheetGrid.CellNoteCollectionElement, PlanningSheetGrid.CellNoteElementName);
            }

            if (!LeftColumns.IsNullOrEmpty())
            {
                writer.WriteEnumerable(this.LeftColumns, PlanningSheetGrid.LeftColumnsCollectionElementName, PlanningSheetGrid.ColumnElementName);
            }

            if (!this.Columns.IsNullOrEmpty())
            {
                writer.WriteEnumerable(this.Columns, PlanningSheetGrid.ColumnsCollectionElementName, PlanningSheetGrid.ColumnElementName);
            }

            if (!this.RightColumns.IsNullOrEmpty())
            {
                writer.WriteEnumerable(this.RightColumns, PlanningSheetGrid.RightColumnsCollectionElementName, PlanningSheetGrid.ColumnElementName);
            }

            if (!this.Headers.IsNullOrEmpty())
            {
                // Each header pair becomes an attribute, matching how both read paths build
                // Headers from Header's attributes.
                writer.WriteEnumerable(this.Headers, PlanningSheetGrid.HeaderElementName, (xmlWriter, item) => { xmlWriter.WriteAttributeString(item.Key, item.Value); });
            }

            if (this.Body != null)
            {
                // The Body wrapper element is written here around GridBody's output, mirroring the
                // read side, where GridBody.ReadXml is called while the reader is on the Body tag.
                writer.WriteStartElement(PlanningSheetGrid.BodyElementName);
                this.Body.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Each section is looked up only as a direct child of element, and results are
        /// materialised with ToArray so the queries run once.
        /// </summary>
        private static void InitializeFromXElement(PlanningSheetGrid sheetGrid, XElement element)
        {
            var formulas = element.Element(PlanningSheetGrid.FormulaCollectionElementName);
            if (formulas != null)
            {
                sheetGrid.Formulas = formulas.Elements(PlanningSheetGrid.FormulaElementName).Select(Formula.FromXElement).ToArray();
            }

            var xCellNotes = element.Element(PlanningSheetGrid.CellNoteCollectionElement);
            if (xCellNotes != null)
            {
                sheetGrid.CellNotes = xCellNotes.Elements(PlanningSheetGrid.CellNoteElementName).Select(CellNote.FromXElement).ToArray();
            }

            var leftColElement = element.Element(PlanningSheetGrid.LeftColumnsCollectionElementName);
            if (leftColElement != null)
            {
                sheetGrid.LeftColumns = PlanningSheetGrid.CreateColumnsCollection(leftColElement).ToArray();
            }

            var columnsElement = element.Element(PlanningSheetGrid.ColumnsCollectionElementName);
            if (columnsElement != null)
            {
                sheetGrid.Columns = PlanningSheetGrid.CreateColumnsCollection(columnsElement).ToArray();
            }

            var rightColumnsElement = element.Element(PlanningSheetGrid.RightColumnsCollectionElementName);
            if (rightColumnsElement != null)
            {
                sheetGrid.RightColumns = PlanningSheetGrid.CreateColumnsCollection(rightColumnsElement).ToArray();
            }

            var hElement = element.Element(PlanningSheetGrid.HeaderElementName);
            if (hElement != null)
            {
                // Keys here are local names, so any namespace prefix on Header attributes is
                // dropped, while ReadXml keys by the qualified name.
                sheetGrid.Headers = hElement.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value);
            }

            var bodyToLoad = element.Element(PlanningSheetGrid.BodyElementName);
            if (bodyToLoad != null)
            {
                sheetGrid.Body = GridBody.FromXElement(bodyToLoad);
            }

            // ColumnIds is set only when Par has a P child. Split keeps empty entries, so "10,,20"
            // gives three ids with an empty one in the middle.
            var pElement = element.Element(PlanningSheetGrid.ParElementName)?.Element(PlanningSheetGrid.PElementName);
            if (pElement != null)
            {
                sheetGrid.ColumnIds = pElement.GetAttributeValue(PlanningSheetGrid.ListAttributeName).Split(',');
            }
        }

        /// <summary>
        /// Lazy iterator over the C children that drops any whose Name is exactly "rn" under
        /// ordinal, case-sensitive comparison. Callers call ToArray on it at once, so the filter
        /// runs once per load.
        /// </summary>
        private static IEnumerable<ViewColumn> CreateColumnsCollection(XElement columnsCollection)
        {
            foreach (var item in columnsCollection.Elements(PlanningSheetGrid.ColumnElementName))
            {
                if (!item.GetAttributeValue(ColumnNameAttributeName).Equals(CounterColumnName, StringComparison.Ordinal))
                {
                    yield return ViewColumn.FromXElement(item);
                }
            }
        }

        /// <summary>
        /// Expects the reader on Par's start tag. A self-closing Par is consumed and yields no ids.
        /// </summary>
        private static IEnumerable<string> ReadPElement(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return Enumerable.Empty<string>();
            }

            // Steps to Par's first child node, which counts as P only if it is that node. If
            // whitespace or another node comes first, the else branch reads one more node and no
            // ids are returned.
            reader.Read();
            if (reader.Name.Equals(PlanningSheetGrid.PElementName, StringComparison.Ordinal))
            {
                var columnDimInfo = reader.GetAttribute(PlanningSheetGrid.ListAttributeName);
                // Moves past P. A missing or empty List attribute yields an empty sequence rather
                // than a single empty id.
                reader.Read();
                if(!string.IsNullOrEmpty(columnDimInfo))
                    return columnDimInfo.Split(',');
            }
            else
            {
                reader.Read();
            }
            return Enumerable.Empty<string>();
        }
    }
}
