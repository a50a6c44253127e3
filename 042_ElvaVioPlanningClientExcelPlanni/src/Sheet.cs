using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// Defines an Excel Planning Sheet Request Attributes
    /// </summary>
    public class Sheet : IXmlSerializable
    {
        private const string SheetElementName = "sheet";
        private const string SheetIdAttributeName = "id";
        private const string SerialAttributeName = "serial";
        private const string RequestTypeAttributeName = "requesttype";
        private const string TickleOnlyAttributeName = "tickleOnly";
        private const string UseOnlyLevelAttributeName = "useOnlyLevel";
        private const string ResetToDefaultAttributeName = "resetToDefault";
        private const string AccountIdAttributeName = "accountid";
        private const string ViewModeAttributeName = "viewmode";
        private const string UseWebsheetApiAttributeName = "usewebsheetapi";
        private const string MaxAllowedCellsAttributeName = "maxallowedcells";
        private const string ViewByPlanMode = "plan";

        /// <summary>
        /// Gets the sheet's Id
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets the sheet serial number
        /// </summary>
        public int Serial { get; set; }

        /// <summary>
        /// Gets the type of request to handle for the sheet
        /// </summary>
        public RequestType RequestType { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not to refresh the sheet
        /// </summary>
        public bool TickleOnly { get; set; }

        /// <summary>
        /// Gets a value indicating whether ot not to use the plan level only
        /// </summary>
        public bool UseOnlyLevel { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not to reset the plan level to default
        /// </summary>
        public bool ResetToDefault { get; set; }

        /// <summary>
        /// Gets the accountId of the sheet belongs to
        /// </summary>
        public int AccountId { get; set; }

        /// <summary>
        /// Gets the Sheet View Mode
        /// </summary>
        public ViewByMode ViewMode { get; private set; }

        /// <summary>
        /// Gets a value indicating whether or not to use a WebSheet API
        /// </summary>
        public bool UseWebSheetApi { get; set; }

        /// <summary>
        /// Gets maximum cells to return in response
        /// </summary>
        public int MaximumAllowedCells { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sheet"/> class for serialization.
        /// </summary>
        internal Sheet()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sheet"/> class that will use the specified sheetId.
        /// </summary>
        /// <param name="id">The sheet id.</param>
        public Sheet(int id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sheet"/> class that will use on the specified sheet id and view mode.
        /// </summary>
        /// <param name="id">The sheet id.</param>
        /// <param name="viewMode">The view mode.</param>
        public Sheet(int id, ViewByMode viewMode)
            : this(id)
        {
            this.ViewMode = viewMode;
        }

        /// <summary>
        /// Auto generated method from XmlSchemaProviderAttribute, Code shouldn't have to change
        /// </summary>
        /// <returns>Null as there is no schema on server side</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the Sheet Elements in the Xml Stream
        /// </summary>
        /// <param name="reader">XmlReader to read</param>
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

            var element = XNode.ReadFrom(reader) as XElement;
            element.AssertName(Sheet.SheetElementName);

            // An absent requesttype becomes the empty string, which maps to RequestType.Default.
            this.RequestType = element.GetAttributeValue(Sheet.RequestTypeAttributeName, string.Empty).RequestTypeFromXmlString();
            this.ViewMode = element.GetAttributeValue(ViewModeAttributeName, ViewByMode.Default);
            // int.MinValue marks an absent serial.
            this.Serial = element.GetAttributeValue(Sheet.SerialAttributeName, int.MinValue);
            this.Id = element.GetAttributeValue<int>(Sheet.SheetIdAttributeName);
            this.UseOnlyLevel = element.GetAttributeValue<bool>(Sheet.UseOnlyLevelAttributeName, false);
            this.ResetToDefault = element.GetAttributeValue<bool>(Sheet.ResetToDefaultAttributeName, false);
            // int.MinValue marks an absent account id. WriteXml then skips it, because it writes
            // only positive values.
            this.AccountId = element.GetAttributeValue<int>(Sheet.AccountIdAttributeName, int.MinValue);
            this.UseWebSheetApi = element.GetAttributeValue<bool>(Sheet.UseWebsheetApiAttributeName, false);
            this.TickleOnly = element.GetAttributeValue<bool>(Sheet.TickleOnlyAttributeName, false);
            this.MaximumAllowedCells = element.GetAttributeValue<int>(Sheet.MaxAllowedCellsAttributeName, 0);
        }

        /// <summary>
        /// Write method from XmlSchemaProviderAttribute, Code shouldn't have to change
        /// </summary>
        /// <param name="writer">Writes the Current Attribute to the File Stream</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString(Sheet.SheetIdAttributeName, XmlConvert.ToString(this.Id));
            writer.WriteAttributeString(Sheet.SerialAttributeName, XmlConvert.ToString(this.Serial));

            // Zero and negative ids, including the int.MinValue read default, are left out.
            if (this.AccountId > 0)
            {
                writer.WriteAttributeString(Sheet.AccountIdAttributeName, XmlConvert.ToString(this.AccountId));
            }

            // Default is omitted, so the server applies its own default. Writing it would send
            // "S".
            if (this.RequestType != RequestType.Default)
            {
                writer.WriteAttributeString(Sheet.RequestTypeAttributeName, this.RequestType.ToXmlString());
            }

            // Only Level is written, and it is written as "plan". Every other mode is omitted.
            if (this.ViewMode == ViewByMode.Level)
            {
                writer.WriteAttributeString(Sheet.ViewModeAttributeName, Sheet.ViewByPlanMode);
            }

            if (this.UseOnlyLevel)
            {
                writer.WriteAttributeString(Sheet.UseOnlyLevelAttributeName, XmlConvert.ToString(this.UseOnlyLevel));
            }

            if (this.ResetToDefault)
            {
                writer.WriteAttributeString(Sheet.ResetToDefaultAttributeName, XmlConvert.ToString(this.ResetToDefault));
            }

            if (this.UseWebSheetApi)
            {
                writer.WriteAttributeString(Sheet.UseWebsheetApiAttributeName, XmlConvert.ToString(this.UseWebSheetApi));
            }

            if (this.TickleOnly)
            {
                writer.WriteAttributeString(Sheet.TickleOnlyAttributeName, XmlConvert.ToString(this.TickleOnly));
            }

            // Zero means no limit is sent.
            if (this.MaximumAllowedCells > 0)
            {
                writer.WriteAttributeString(Sheet.MaxAllowedCellsAttributeName, XmlConvert.ToString(this.MaximumAllowedCells));
            }
        }
    }
}
