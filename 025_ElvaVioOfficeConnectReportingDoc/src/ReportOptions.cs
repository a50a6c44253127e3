using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Read and write options on a per report basis.
    /// </summary>
    public class ReportOptions : IXmlSerializable, IDeepCloneable<ReportOptions>
    {
        private const string AreDatesRelativeByDefaultAttributeName = "areDatesRelativeByDefault";
        private const string AutoFitColumnsOnRefreshAttributeName = "autoFitColumnsOnRefresh";
        private const string RoundingAttributeName = "rounding";
        private const string DisplayZeroForBlankAttributeName = "displayZeroForBlank";
        private const string ClearDataOnSaveAttributeName = "clearDataOnSave";
        private const string HighlightSetValuesEditableCellsAttributeName = "highlightEditableCells";
        private const string UpdateReportGroupsOnRefreshAttributeName = "updateReportGroupsOnRefresh";
        private const string EnableUnknownFiltersAttributeName = "enableUnknownFilters";

        /// <summary>
        /// Whether or not to use relative dates when initializing a new report.
        /// </summary>
        public bool AreDatesRelativeByDefault { get; set; } = true;
        
        /// <summary>
        /// Whether or not to autofit columns after a refresh occurs.
        /// </summary>
        public bool AutoFitColumnsOnRefresh { get; set; } = true;

        /// <summary>
        /// The rounding behavior to use during the refresh.
        /// </summary>
        public Rounding Rounding { get; set; } = Rounding.LeafNode;

        /// <summary>
        /// Whether or not to display zeros for blank elements during a refresh.
        /// </summary>
        public bool DisplayZeroForBlank { get; set; } = true;

        /// <summary>
        /// Options related to Explore function.
        /// </summary>
        public ExploreOptions ExploreOptions { get; private set; } = new ExploreOptions();

        /// <summary>
        /// Gets or sets a value indicating whether report groups should be updated on refresh.
        /// </summary>
        public bool UpdateReportGroupsOnRefresh { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether cells in sets of values that point to editable sets should be highlighted after a refresh.
        /// </summary>
        /// <example>Given a set of values [sum(July 2021)-ALL_ACCOUNTS] (which points to an editable set) in the sales
        /// report, the AC spreadsheet cells for that set of values will be highlighted green, to indicate those are
        /// editable cells.</example>
        public bool HighlightSetValuesEditableCells { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether unknown filters should be enabled while creating/editing report.
        /// </summary>        
        public bool EnableUnknownFilters { get; set; } = false;

        /// <summary>
        /// Whether or not to clear the report's data on document save.
        /// </summary>
        public bool ClearDataOnSave { get; set; }

        /// <summary>
        /// Internal parameterless form used by DeepClone and XML reading; relative dates default to
        /// on.
        /// </summary>
        internal ReportOptions()
            : this(true)
        {
        }

        /// <summary>
        /// Create a new report options object.
        /// </summary>
        /// <param name="areDatesRelativeByDefault">Whether or not use relative dates when initializing a new report.</param>
        public ReportOptions(bool areDatesRelativeByDefault)
        {
            this.AreDatesRelativeByDefault = areDatesRelativeByDefault;
        }

        /// <inheritdoc />
        public ReportOptions DeepClone()
        {
            return new ReportOptions
            {
                AreDatesRelativeByDefault = this.AreDatesRelativeByDefault,
                AutoFitColumnsOnRefresh = this.AutoFitColumnsOnRefresh,
                DisplayZeroForBlank = this.DisplayZeroForBlank,
                ClearDataOnSave = this.ClearDataOnSave,
                HighlightSetValuesEditableCells = this.HighlightSetValuesEditableCells,
                Rounding = this.Rounding,
                ExploreOptions = this.ExploreOptions.DeepClone(),
                UpdateReportGroupsOnRefresh = this.UpdateReportGroupsOnRefresh,
                EnableUnknownFilters = this.EnableUnknownFilters
            };
        }

        /// <inheritdoc />
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <inheritdoc />
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // Move to content so that we get past whitespace
            reader.MoveToContent();

            // Missing attributes fall back to the reader helper's defaults, which for the first
            // four may differ from the property initializers here.
            this.AreDatesRelativeByDefault = reader.GetAttributeValue<bool>(AreDatesRelativeByDefaultAttributeName);
            this.AutoFitColumnsOnRefresh = reader.GetAttributeValue<bool>(AutoFitColumnsOnRefreshAttributeName);
            this.Rounding = (Rounding)reader.GetAttributeValue<int>(RoundingAttributeName);
            this.DisplayZeroForBlank = reader.GetAttributeValue<bool>(DisplayZeroForBlankAttributeName);
            // Older documents without this attribute read as true, unlike the property's default
            // of false.
            this.ClearDataOnSave = reader.GetAttributeValue<bool>(ClearDataOnSaveAttributeName, true);
            this.HighlightSetValuesEditableCells =
                reader.GetAttributeValue<bool>(HighlightSetValuesEditableCellsAttributeName, true);
            // Explore options are read as attributes of the same element, so this must run while
            // the reader is still on that element.
            this.ExploreOptions.ReadXml(reader);
            this.UpdateReportGroupsOnRefresh = reader.GetAttributeValue<bool>(UpdateReportGroupsOnRefreshAttributeName, true);
            this.EnableUnknownFilters = reader.GetAttributeValue<bool>(EnableUnknownFiltersAttributeName, false);

            // Moves past the options element once all its attributes are read.
            reader.Read();
        }

        /// <inheritdoc />
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString(AreDatesRelativeByDefaultAttributeName, XmlConvert.ToString(this.AreDatesRelativeByDefault));
            writer.WriteAttributeString(AutoFitColumnsOnRefreshAttributeName, XmlConvert.ToString(this.AutoFitColumnsOnRefresh));
            writer.WriteAttributeString(RoundingAttributeName, XmlConvert.ToString((int)this.Rounding));
            writer.WriteAttributeString(DisplayZeroForBlankAttributeName, XmlConvert.ToString(this.DisplayZeroForBlank));
            writer.WriteAttributeString(ClearDataOnSaveAttributeName, XmlConvert.ToString(this.ClearDataOnSave));
            writer.WriteAttributeString(HighlightSetValuesEditableCellsAttributeName, XmlConvert.ToString(this.HighlightSetValuesEditableCells));
            // Explore options write their own attributes on this element, so no child element may
            // be started before the remaining attributes.
            this.ExploreOptions.WriteXml(writer);
            writer.WriteAttributeString(UpdateReportGroupsOnRefreshAttributeName, XmlConvert.ToString(this.UpdateReportGroupsOnRefresh));
            writer.WriteAttributeString(EnableUnknownFiltersAttributeName, XmlConvert.ToString(this.EnableUnknownFilters));
        }
    }
}
