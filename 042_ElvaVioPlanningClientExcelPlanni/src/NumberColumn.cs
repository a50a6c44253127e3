/*
 * Gives number columns their shared attributes. InitializeItemFromXElement reads them from an
 * element and WriteItemXml writes them back. Reading fills defaults for missing attributes.
 * Writing leaves out each attribute still at its default, except the id, so a read-then-write
 * round trip doesn't add attributes. The subclasses shown here only supply their element name.
 */
namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Xml;
    using System.Xml.Linq;
    using ElvaVio.Common;

    /// <summary>
    /// A column of values by row (a driver and the like): its id, the kind of value, how it is
    /// displayed and how it rolls up over time.
    /// </summary>
    public abstract class NumberColumn : ColumnItem
    {
        private const string IdAttributeName = "id";
        private const string TypeAttributeName = "type";
        private const string DisplayAsAttributeName = "displayAs";
        private const string TimeRollupAttributeName = "timeRollup";
        private const string DisplayOnlyAttributeName = "display-only";

        public int Id { get; private set; }

        public DriverType DriverType { get; private set; }

        public DisplayType DisplayAs { get; private set; }

        public TimeRollupType TimeRollupType { get; private set; }

        /// <summary>
        /// Gets whether the column only displays values and is never saved.
        /// </summary>
        public bool IsDisplayOnly { get; private set; }

        protected override void InitializeItemFromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // A missing or empty id attribute reads as 0.
            this.Id = element.GetAttributeValue<int>(IdAttributeName, 0);
            // The type and time rollup codes are mapped by the FromStringValue extensions. A
            // missing attribute passes the empty string.
            this.DriverType = this.DriverType.FromStringValue(element.GetAttributeValue(TypeAttributeName, string.Empty));
            this.TimeRollupType = this.TimeRollupType.FromStringValue(element.GetAttributeValue(TimeRollupAttributeName, string.Empty));
            // The text is parsed case-insensitively against the DisplayType names, so
            // "percentage", "Percent" or "percent" all give Percentage. A numeric string parses as
            // that number, and empty or unknown text gives None.
            this.DisplayAs = Enum.TryParse(element.GetAttributeValue(DisplayAsAttributeName, string.Empty), true, out DisplayType displayAs) ? displayAs : DisplayType.None;
            this.IsDisplayOnly = element.GetAttributeValue<bool>(DisplayOnlyAttributeName, false);
        }

        protected override void WriteItemXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // The id is always written, even when it is 0.
            writer.WriteAttributeString(IdAttributeName, XmlConvert.ToString(this.Id));
            if (this.DriverType != DriverType.None)
            {
                writer.WriteAttributeString(TypeAttributeName, this.DriverType.ToStringValue());
            }

            if (this.TimeRollupType != TimeRollupType.None)
            {
                writer.WriteAttributeString(TimeRollupAttributeName, this.TimeRollupType.ToStringValue());
            }

            if (this.DisplayAs != DisplayType.None)
            {
                // The member name written here is read back by the case-insensitive Enum.TryParse
                // in InitializeItemFromXElement.
                writer.WriteAttributeString(DisplayAsAttributeName, this.DisplayAs.ToString());
            }

            // display-only is written only when true, which matches the false default used when
            // reading.
            if (this.IsDisplayOnly)
            {
                writer.WriteAttributeString(DisplayOnlyAttributeName, XmlConvert.ToString(this.IsDisplayOnly));
            }
        }
    }
}
