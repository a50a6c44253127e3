/*
 * Turns the Sheet element of a planning reply into an object and back through IXmlSerializable.
 * ReadXml loads the whole element into an XElement and takes its attributes, with 0 or false
 * passed as the fallback for each one. It then sends each child element, by local name, to that
 * part's own reader. The grid, columns, view state, cube dimensions, currency and accounts are
 * read as XML, while the grid metadata, column names and feeder result are read as JSON text.
 * WriteXml writes the same attributes and then each part that is set, so a part left null on read
 * is also left out on write. Every property has a private setter, so only ReadXml fills them.
 */
namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;
    using Newtonsoft.Json;

    /// <summary>
    /// The sheet an excelPlanning call returns (the "Sheet" element of its output): the grid's
    /// serial and flags as attributes, then, as the request asked, its columns, grid, view state,
    /// cube dimensions, currency, accounts, column metadata and the JSON result of a sheet
    /// operation (the feeder).
    /// </summary>
    [XmlRoot(RootElementName)]
    public class PlanningSheet : IXmlSerializable
    {
        /// <summary>
        /// Also the XmlRoot name; ReadXml checks the element it reads against it before setting any
        /// property.
        /// </summary>
        internal const string RootElementName = "Sheet";
        internal const string FeederElementName = "feeder";
        private const string GridSerialAttributeName = "gridSerial";
        private const string EditableAttributeName = "editable";
        private const string CanAddCellNotesAttributeName = "canAddCellNotes";
        private const string AllowEditsInRollupModeAttributeName = "allowEditsInRollupMode";
        private const string PlanHasChildrenAttributeName = "planHasChildren";
        private const string UserIdAttributeName = "userId";
        private const string StartTimeslotAttributeName = "startTimeslot";
        private const string CoarsestStratumIdAttributeName = "coarsestStratumId";
        private const string FinestStratumIdAttributeName = "finestStratumId";
        private const string TruncationEnabledAttributeName = "truncationEnabled";
        private const string TruncatedSplitsCountAttributeName = "truncatedSplitsCount";
        private const string FilteredSplitsCountAttributeName = "filteredSplitsCount";
        private const string DisableAddRowPerDacAttributeName = "disableAddRowPerDac";
        private const string GridElementName = "Grid";
        private const string ColumnsElementName = "columns";
        private const string ViewStateElementName = "view-state";
        private const string CubeDimensionsElementName = "cube-dims";
        private const string CurrencyElementName = "Currency";
        private const string InputAccountElementName = "input-account";
        private const string AccountInfoElementName = "I";
        private const string CumulativeAccountsElementName = "cumulativeAccounts";
        private const string CumulativeAccountElementName = "cumulativeAccount";
        private const string GridMetaElementName = "gridMeta";
        private const string ColumnIdToNameElementName = "colIdToName";

        public int GridSerial { get; private set; }

        public bool Editable { get; private set; }

        public bool CanAddCellNotes { get; private set; }

        public bool AllowEditsInRollupMode { get; private set; }

        public bool PlanHasChildren { get; private set; }

        public int UserId { get; private set; }

        /// <summary>
        /// Null when the attribute is absent; WriteXml then leaves the attribute out, while the
        /// other numbers are always written, as 0 if unset.
        /// </summary>
        public int? StartTimeslot { get; private set; }

        public int CoarsestStratumId { get; private set; }

        public int FinestStratumId { get; private set; }

        public bool TruncationEnabled { get; private set; }

        public int TruncatedSplitsCount { get; private set; }

        public int FilteredSplitsCount { get; private set; }

        public bool IsDisableAddRowPerDac { get; private set; }

        public SheetColumns SheetColumns { get; private set; }

        public PlanningSheetGrid PlanningSheetGrid { get; private set; }

        public ViewState ViewState { get; private set; }

        public CubeDimensions CubeDimensions { get; private set; }

        public Currency Currency { get; private set; }

        /// <summary>
        /// Gets the account the sheet's input rows belong to.
        /// </summary>
        public AccountInfo InputAccount { get; private set; }

        /// <summary>
        /// Null until a cumulativeAccounts element is read; it then holds every cumulativeAccount
        /// child, and children with other names are ignored.
        /// </summary>
        public IEnumerable<CumulativeAccount> CumulativeAccounts { get; private set; }

        /// <summary>
        /// Gets the metadata of each grid column, by column name.
        /// </summary>
        public IReadOnlyDictionary<string, ColumnMeta> GridMeta { get; private set; } = new Dictionary<string, ColumnMeta>();

        /// <summary>
        /// Gets the name of each grid column, by column id.
        /// </summary>
        public IReadOnlyDictionary<string, string> ColIdToName { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// Gets the result of a sheet operation, or null.
        /// </summary>
        public FeederResponse FeederResponseJson { get; private set; }

        /// <summary>
        /// IXmlSerializable expects null here; no schema is given.
        /// </summary>
        public XmlSchema GetSchema() => null;

        /// <summary>
        /// Reads the whole Sheet element; the reader ends past it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // A reader that is not at an element after skipping whitespace and comments leaves
            // every property as it was.
            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }

            // ReadFrom consumes the whole element, so the reader ends past it as XmlSerializer
            // expects; the check above ensures the cast yields an element.
            XElement element = XNode.ReadFrom(reader) as XElement;
            element.AssertName(RootElementName);

            this.GridSerial = element.GetAttributeValue<int>(GridSerialAttributeName, 0);
            this.Editable = element.GetAttributeValue<bool>(EditableAttributeName, false);
            this.CanAddCellNotes = element.GetAttributeValue<bool>(CanAddCellNotesAttributeName, false);
            this.AllowEditsInRollupMode = element.GetAttributeValue<bool>(AllowEditsInRollupModeAttributeName, false);
            this.PlanHasChildren = element.GetAttributeValue<bool>(PlanHasChildrenAttributeName, false);
            this.UserId = element.GetAttributeValue<int>(UserIdAttributeName, 0);
            this.StartTimeslot = element.GetNullableAttributeValue<int>(StartTimeslotAttributeName);
            this.CoarsestStratumId = element.GetAttributeValue<int>(CoarsestStratumIdAttributeName, 0);
            this.FinestStratumId = element.GetAttributeValue<int>(FinestStratumIdAttributeName, 0);
            this.TruncationEnabled = element.GetAttributeValue<bool>(TruncationEnabledAttributeName, false);
            this.TruncatedSplitsCount = element.GetAttributeValue<int>(TruncatedSplitsCountAttributeName, 0);
            this.FilteredSplitsCount = element.GetAttributeValue<int>(FilteredSplitsCountAttributeName, 0);
            this.IsDisableAddRowPerDac = element.GetAttributeValue<bool>(DisableAddRowPerDacAttributeName, false);

            // Children are matched by local name, in any order; unknown ones are skipped, and a
            // repeated child overwrites the earlier one (two Grid elements leave the second).
            foreach (XElement child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case GridElementName:
                        this.PlanningSheetGrid = PlanningSheetGrid.FromXElement(child);
                        break;
                    case ColumnsElementName:
                        // SheetColumns and ViewState read themselves through IXmlSerializable, so
                        // Read gives them a reader over just this child.
                        this.SheetColumns = Read(child, new SheetColumns());
                        break;
                    case ViewStateElementName:
                        this.ViewState = Read(child, new ViewState());
                        break;
                    case CubeDimensionsElementName:
                        this.CubeDimensions = CubeDimensions.FromXElement(child);
                        break;
                    case CurrencyElementName:
                        this.Currency = Currency.FromXElement(child);
                        break;
                    case InputAccountElementName:
                        // Only the first child is read, whatever its name (WriteXml writes it as
                        // I); an empty input-account sets InputAccount to null.
                        XElement account = child.Elements().FirstOrDefault();
                        this.InputAccount = account == null ? null : AccountInfo.FromXElement(account);
                        break;
                    case CumulativeAccountsElementName:
                        // ToList runs the projection once here, so enumerating CumulativeAccounts
                        // later does not re-read the XElement.
                        this.CumulativeAccounts = child.Elements(CumulativeAccountElementName).Select(CumulativeAccount.FromXElement).ToList();
                        break;
                    case GridMetaElementName:
                        // The text is a JSON object from column name to metadata; a JSON null
                        // gives an empty map, which keeps GridMeta non-null for the Count checks
                        // in WriteXml.
                        this.GridMeta = JsonConvert.DeserializeObject<Dictionary<string, ColumnMeta>>(child.Value) ?? new Dictionary<string, ColumnMeta>();
                        break;
                    case ColumnIdToNameElementName:
                        // Same JSON handling as gridMeta, mapping column id to column name.
                        this.ColIdToName = JsonConvert.DeserializeObject<Dictionary<string, string>>(child.Value) ?? new Dictionary<string, string>();
                        break;
                    case FeederElementName:
                        // Empty text, as from an empty feeder element, gives null instead of a
                        // parse; the CDATA written by WriteXml comes back through Value as plain
                        // text.
                        this.FeederResponseJson = string.IsNullOrEmpty(child.Value) ? null : JsonConvert.DeserializeObject<FeederResponse>(child.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the attributes and the parts the sheet holds; the caller writes the Sheet
        /// element itself.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // All attributes must be written before any child element starts, so they come first;
            // XmlConvert gives culture-free text such as true or 12.
            writer.WriteAttributeString(GridSerialAttributeName, XmlConvert.ToString(this.GridSerial));
            writer.WriteAttributeString(EditableAttributeName, XmlConvert.ToString(this.Editable));
            writer.WriteAttributeString(CanAddCellNotesAttributeName, XmlConvert.ToString(this.CanAddCellNotes));
            writer.WriteAttributeString(AllowEditsInRollupModeAttributeName, XmlConvert.ToString(this.AllowEditsInRollupMode));
            writer.WriteAttributeString(PlanHasChildrenAttributeName, XmlConvert.ToString(this.PlanHasChildren));
            writer.WriteAttributeString(UserIdAttributeName, XmlConvert.ToString(this.UserId));
            if (this.StartTimeslot.HasValue)
            {
                writer.WriteAttributeString(StartTimeslotAttributeName, XmlConvert.ToString(this.StartTimeslot.Value));
            }

            writer.WriteAttributeString(CoarsestStratumIdAttributeName, XmlConvert.ToString(this.CoarsestStratumId));
            writer.WriteAttributeString(FinestStratumIdAttributeName, XmlConvert.ToString(this.FinestStratumId));
            writer.WriteAttributeString(TruncationEnabledAttributeName, XmlConvert.ToString(this.TruncationEnabled));
            writer.WriteAttributeString(TruncatedSplitsCountAttributeName, XmlConvert.ToString(this.TruncatedSplitsCount));
            writer.WriteAttributeString(FilteredSplitsCountAttributeName, XmlConvert.ToString(this.FilteredSplitsCount));
            writer.WriteAttributeString(DisableAddRowPerDacAttributeName, XmlConvert.ToString(this.IsDisableAddRowPerDac));

            // Each part is written only when set; the order differs from the read switch, which
            // matches by name and so accepts any order.
            Write(writer, ColumnsElementName, this.SheetColumns);
            Write(writer, GridElementName, this.PlanningSheetGrid);
            Write(writer, ViewStateElementName, this.ViewState);
            Write(writer, CubeDimensionsElementName, this.CubeDimensions);
            Write(writer, CurrencyElementName, this.Currency);

            if (this.InputAccount != null)
            {
                writer.WriteStartElement(InputAccountElementName);
                Write(writer, AccountInfoElementName, this.InputAccount);
                writer.WriteEndElement();
            }

            if (this.CumulativeAccounts != null)
            {
                // Only a null list is skipped; an empty list still goes to WriteEnumerable.
                writer.WriteEnumerable(this.CumulativeAccounts, CumulativeAccountsElementName, CumulativeAccountElementName);
            }

            // Empty maps are left out, and reading a sheet without them keeps the empty default,
            // so a round trip still gives a count of zero.
            if (this.GridMeta.Count > 0)
            {
                writer.WriteElementString(GridMetaElementName, JsonConvert.SerializeObject(this.GridMeta));
            }

            if (this.ColIdToName.Count > 0)
            {
                writer.WriteElementString(ColumnIdToNameElementName, JsonConvert.SerializeObject(this.ColIdToName));
            }

            if (this.FeederResponseJson != null)
            {
                writer.WriteStartElement(FeederElementName);
                // CDATA lets the JSON carry quotes, angle brackets and ampersands without
                // escaping.
                writer.WriteCData(JsonConvert.SerializeObject(this.FeederResponseJson));
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Gives a part a reader over this child alone, so its ReadXml cannot run into sibling
        /// elements. The reader is disposed after use, and the same item is returned so the call
        /// can be assigned in one step.
        /// </summary>
        private static T Read<T>(XElement element, T item)
            where T : IXmlSerializable
        {
            using (XmlReader elementReader = element.CreateReader())
            {
                item.ReadXml(elementReader);
            }

            return item;
        }

        /// <summary>
        /// Adds the wrapper element around a part whose WriteXml writes only content; a null part
        /// writes nothing at all.
        /// </summary>
        private static void Write(XmlWriter writer, string elementName, IXmlSerializable item)
        {
            if (item == null)
            {
                return;
            }

            writer.WriteStartElement(elementName);
            item.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
