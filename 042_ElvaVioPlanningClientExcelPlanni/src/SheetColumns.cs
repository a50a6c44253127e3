using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// Defines an Excel Planning Sheet result element containing Column Structure of the sheet
    /// </summary>
    public class SheetColumns : IXmlSerializable
    {
        private const string RootElementName = "columns";
        private const string NumFrozenAttributeName = "num-frozen";
        private const string AssignablePlanElementName = "assignable-plan";
        private const string DimensionElementName = "dimension";
        private const string DriverElementName = "driver";
        private const string InitialValueElementName = "initial-value-column";
        private const string InputGridElementName = "input-grid";
        private const string PlanCurrencyElementName = "plan-currency";

        /// <summary>
        /// Gets the frozen number of the columns
        /// </summary>
        public int NumberFrozen { get; private set; }

        /// <summary>
        /// Gets a collection of ColumnItems
        /// </summary>
        public Collection<ColumnItem> Columns { get; private set; } = new Collection<ColumnItem>();

        /// <summary>
        /// Generated Method from XmlSchemaProviderAttribute, Code shouldn't have to change
        /// </summary>
        /// <returns>Null as there is no Xml schema on remote site</returns>
        public XmlSchema GetSchema()
        {
            return null;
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

            reader.MoveToContent();

            string numFrozenValue = reader.GetAttribute(SheetColumns.NumFrozenAttributeName);
            if (numFrozenValue != null)
            {
                // XmlConvert throws on a value that is not an integer. A missing attribute keeps
                // 0.
                this.NumberFrozen = XmlConvert.ToInt32(numFrozenValue);
            }

            // A self-closing columns element has no children and no closing tag, so the reader
            // is left on that element.
            if (reader.IsEmptyElement)
            {
                return;
            }

            // Exits positioned on the closing columns tag, which this method does not consume.
            while (reader.MoveToContent() != XmlNodeType.EndElement ||
                   !reader.LocalName.Equals(SheetColumns.RootElementName, StringComparison.Ordinal))
            {
                switch (reader.LocalName)
                {
                    case SheetColumns.AssignablePlanElementName:
                        var assignablePlan = new AssignablePlan();
                        assignablePlan.ReadXml(reader);
                        this.Columns.Add(assignablePlan);
                        break;
                    case SheetColumns.DimensionElementName:
                        var dimension = new Dimension();
                        dimension.ReadXml(reader);
                        this.Columns.Add(dimension);
                        break;
                    case SheetColumns.DriverElementName:
                        var driver = new Driver();
                        driver.ReadXml(reader);
                        this.Columns.Add(driver);
                        break;
                    case SheetColumns.InitialValueElementName:
                        var initialValue = new InitialValueColumn();
                        initialValue.ReadXml(reader);
                        this.Columns.Add(initialValue);
                        break;
                    case SheetColumns.InputGridElementName:
                        var inputGrid = new InputGrid();
                        inputGrid.ReadXml(reader);
                        this.Columns.Add(inputGrid);
                        break;
                    case SheetColumns.PlanCurrencyElementName:
                        var planCurrency = new PlanCurrency();
                        planCurrency.ReadXml(reader);
                        this.Columns.Add(planCurrency);
                        break;
                    // Unknown nodes, including whitespace and the opening columns element itself,
                    // are skipped one node at a time.
                    default:
                        reader.Read();
                        break;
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

            writer.WriteAttributeString(SheetColumns.NumFrozenAttributeName, XmlConvert.ToString(this.NumberFrozen));

            foreach (var column in this.Columns)
            {
                // Each column supplies its own element name, so the reader's switch must know
                // every name written here.
                writer.WriteStartElement(column.RootElementName);
                column.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
