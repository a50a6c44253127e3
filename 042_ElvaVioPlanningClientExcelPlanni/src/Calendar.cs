/*
 * Holds the time range and column layout of a request, read from and written to a "calendar"
 * element. Both directions cover the same parts: id and isDefault attributes, start and end
 * periods, the columns list, a multi-version comparison block, a viewport position and a cube-dim
 * time dimension. ReadXml fills an existing instance in place, so parts that are absent keep
 * whatever the constructor set, such as StartOfVersion and EndOfVersion for the periods. Set
 * methods let callers swap in the comparison info or the time dimension after construction.
 */
namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    /// <summary>
    /// Defines a time period for the columns of a request to the spreads controller.
    /// </summary>
    [XmlRoot(ElementName = "calendar")]
    public class Calendar : IXmlSerializable
    {
        // The Start Period of the display
        private const string StartPeriodElementName = "start-period";

        // The End Period of the display
        private const string EndPeriodElementName = "end-period";

        // The Collection of Period
        private const string ColumnsCollectionElementName = "columns";

        // The Period
        private const string ColumnElementName = "column";

        /// <summary>
        /// Only used to find the closing tag that ends the read loop.
        /// </summary>
        private const string CalendarElementName = "calendar";
        private const string IsDefaultAttributeName = "isDefault";
        private const string IdAttributeName = "id";

        /// <summary>
        /// Backing field so that ReadXml and SetVersionComparisonInfo can replace the value while
        /// the property stays get-only.
        /// </summary>
        private VersionComparisonInfo versionComparisonInfo;
        private const string ViewPortElementName = "viewport";
        private const string ViewPortRowAttributeName = "rowId";
        private const string ViewPortColumnAttributeName = "colId";
        private const string VersionsComparisionInfoElementName = "multi-version";
        private const string CubeDimElementName = "cube-dim";
        /// <summary>
        /// Gets the version comparison info.
        /// </summary>
        /// <value>
        /// The version comparison information.
        /// </value>
        public VersionComparisonInfo VersionComparisonInfo => versionComparisonInfo;

        public Period StartPeriod { get; private set; }

        public string Id { get; private set; }

        public bool IsDefault { get; private set; }

        public Period EndPeriod { get; private set; }

        public string ViewportRow { get; private set; }

        public string ViewportColumn { get; private set; }

        /// <summary>
        /// Starts as an empty collection, but the full constructor assigns whatever it is given,
        /// including null.
        /// </summary>
        public Collection<Column> Columns { get; private set; } = new Collection<Column>();

        #region Constructor
        /// <summary>
        /// Assigns every value as given, with no null checks; WriteXml skips a null period, columns
        /// list, comparison info or time dimension.
        /// </summary>
        public Calendar(string id, bool isDefault, Period startPeriod, Period endPeriod, Collection<Column> columns,
            VersionComparisonInfo versionComparisonInfo, CubeDimension timeDimension, string viewportRow, string viewportColumn)
        {
            this.Id = id;
            this.IsDefault = isDefault;
            this.StartPeriod = startPeriod;
            this.EndPeriod = endPeriod;
            this.Columns = columns;
            this.ViewportColumn = viewportColumn;
            this.ViewportRow = viewportRow;
            this.versionComparisonInfo = versionComparisonInfo;
            this.TimeDimension = timeDimension;
        }

        /// <summary>
        /// The default used before ReadXml: the whole version range, no columns, and no time
        /// dimension.
        /// </summary>
        public Calendar()
        {
            this.StartPeriod = Period.StartOfVersion;
            this.EndPeriod = Period.EndOfVersion;
        }
        

        // this constructor should only be used by clients converting from old ExcelAPI calls to new API calls where the client doesn't have the calendar data at their disposal
        public Calendar(string Id, bool isDefault, CubeDimension timeDimension)
            : this(Id, isDefault, Period.StartOfVersion, Period.EndOfVersion, null, null, timeDimension, null, null)
        {

        }
        #endregion

        public CubeDimension TimeDimension { get; set; }

        /// <summary>
        /// Throws ArgumentNullException for an empty string too, not only for null.
        /// </summary>
        public void SetTimeDimension(string selectedValueId)
        {
            if (string.IsNullOrEmpty(selectedValueId))
            {
                throw new ArgumentNullException(nameof(selectedValueId));
            }

            this.TimeDimension = new CubeDimension(-3, selectedValueId); // hard coding the selectorID to -3
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void SetVersionComparisonInfo(VersionComparisonInfo versionComparisonInfo)
        {
            if (versionComparisonInfo == null)
            {
                throw new ArgumentNullException(nameof(versionComparisonInfo));
            }

            this.versionComparisonInfo = versionComparisonInfo;
        }
        /// <summary>
        /// The attributes are read on the start tag before moving into content; when an attribute
        /// is absent or empty, the current value is kept.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            reader.MoveToContent(); // lands us on the <calendar> element

            string isDefaultAttribute = reader.GetAttribute(IsDefaultAttributeName);
            if (!string.IsNullOrEmpty(isDefaultAttribute))
            {
                this.IsDefault = XmlConvert.ToBoolean(isDefaultAttribute);
            }

            string idAttribute = reader.GetAttribute(IdAttributeName);
            if (!string.IsNullOrEmpty(idAttribute))
            {
                this.Id = idAttribute;
            }

            // A self-closing calendar has no children, so a single Read steps past it and the loop
            // is skipped.
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                // Loops until the closing calendar tag. Every branch has to move the reader
                // forward, otherwise the same node is seen again forever; the default branch does
                // this for unknown nodes.
                while (reader.MoveToContent() != XmlNodeType.EndElement || !reader.LocalName.Equals(CalendarElementName, StringComparison.Ordinal))
                {
                    switch (reader.LocalName)
                    {
                        case ColumnsCollectionElementName:
                            this.Columns = new Collection<Column>(reader.GetCollection<Column>(ColumnElementName).ToList());
                            break;
                        case StartPeriodElementName:
                            this.StartPeriod = new Period();
                            this.StartPeriod.ReadXml(reader);
                            break;

                        case EndPeriodElementName:
                            this.EndPeriod = new Period();
                            this.EndPeriod.ReadXml(reader);
                            break;
                        case ViewPortElementName:
                            // Both positions come from attributes on the start tag; the Read steps
                            // past the tag, and any content inside it is skipped by the default
                            // branch on later passes.
                            this.ViewportRow = reader.GetAttribute(ViewPortRowAttributeName);
                            this.ViewportColumn = reader.GetAttribute(ViewPortColumnAttributeName);
                            reader.Read();
                            break;
                        case VersionsComparisionInfoElementName:
                            this.versionComparisonInfo = new VersionComparisonInfo();
                            this.versionComparisonInfo.ReadXml(reader);
                            break;
                        case CubeDimElementName:
                            this.TimeDimension = new CubeDimension();
                            this.TimeDimension.ReadXml(reader);
                            break;
                        default:
                            reader.Read();
                            break;
                    }
                }

                // Consumes the closing calendar tag so the caller continues after it.
                reader.Read();
            }
        }

        /// <summary>
        /// Attributes are written first, because an XmlWriter needs them before any child element.
        /// The caller opens and closes the calendar element itself.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString(IdAttributeName, this.Id);
            writer.WriteAttributeString(IsDefaultAttributeName, XmlConvert.ToString(this.IsDefault));

            // Each period is wrapped in its own named element here, and this name is what ReadXml
            // switches on.
            if (this.StartPeriod != null)
            {
                writer.WriteStartElement(StartPeriodElementName);
                this.StartPeriod.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.EndPeriod != null)
            {
                writer.WriteStartElement(EndPeriodElementName);
                this.EndPeriod.WriteXml(writer);
                writer.WriteEndElement();
            }

            // The null-conditional keeps a null Columns list from throwing; an empty list writes
            // no columns element.
            if (this.Columns?.Count > 0)
            {
                writer.WriteStartElement(ColumnsCollectionElementName);
                foreach (Column column in this.Columns)
                {
                    writer.WriteStartElement(ColumnElementName);
                    column.WriteXml(writer);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            if (this.VersionComparisonInfo != null)
            {
                // No wrapper element is written here, unlike the periods, so the element name
                // comes from VersionComparisonInfo.WriteXml.
                this.VersionComparisonInfo.WriteXml(writer);
            }

            // The viewport is written only when a column is set; the row attribute is written
            // alongside it even if it is empty.
            if (!string.IsNullOrEmpty(this.ViewportColumn))
            {
                writer.WriteStartElement(ViewPortElementName);
                writer.WriteAttributeString(ViewPortRowAttributeName, this.ViewportRow);
                writer.WriteAttributeString(ViewPortColumnAttributeName, this.ViewportColumn);
                writer.WriteEndElement();
            }

            if (this.TimeDimension != null)
            {
                writer.WriteStartElement(CubeDimElementName);
                this.TimeDimension.WriteXml(writer); // Write CubeDim with a single, selected member that represents the time selector
                writer.WriteEndElement();
            }
        }
    }
}
