namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using System.Globalization;

    using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;

    /// <summary>
    /// Represents a reports naming option for repeating report sets.
    /// </summary>
    public class RepeatingReportsNameOption
    {
        /// <summary>
        /// Stored only to build DisplayText; the raw sheet and dimension names are not exposed as
        /// properties.
        /// </summary>
        private readonly string sheetName;

        private readonly string elementTypeName;

        /// <summary>
        /// Initializes a new instance of the <see cref="RepeatingReportsNameOption"/> class.
        /// </summary>
        /// <param name="sheetName">The relevant sheet name.</param>
        /// <param name="elementTypeName">The relevant dimension type name.</param>
        /// <param name="delimiter">The delimiter.</param>
        /// <param name="sheetNameFirst">A value indicating whether the sheet name comes before the dimension name.</param>
        internal RepeatingReportsNameOption(string sheetName, string elementTypeName, Delimiter delimiter, bool sheetNameFirst)
        {
            this.sheetName = sheetName;
            this.elementTypeName = elementTypeName;
            this.Delimiter = delimiter;
            this.SheetNameFirst = sheetNameFirst;
        }

        /// <summary>
        /// Gets the delimiter.
        /// </summary>
        public Delimiter Delimiter { get; }

        /// <summary>
        /// Gets a value indicating whether the sheet name comes before the dimension name.
        /// </summary>
        public bool SheetNameFirst { get; }

        /// <summary>
        /// Gets a display string suitable to describe this naming option to a user.
        /// </summary>
        public string DisplayText
        {
            // Recomputed on every read, so a change of current culture or resource language is
            // reflected the next time it is shown.
            get
            {
                // The dimension type name is wrapped in its own resource format first, so the same
                // decorated label is used whichever side of the delimiter it lands on.
                string elementDescriptor = string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.RepeatingElementNameFormat,
                    this.elementTypeName);

                // Both branches use the one RepeatingReportNameFormat with three arguments; only
                // the order of the outer two changes, so that resource must keep the delimiter as
                // its middle placeholder.
                return this.SheetNameFirst
                           ? string.Format(
                               CultureInfo.CurrentCulture,
                               Resources.RepeatingReportNameFormat,
                               this.sheetName,
                               this.Delimiter.Value,
                               elementDescriptor)
                           : string.Format(
                               CultureInfo.CurrentCulture,
                               Resources.RepeatingReportNameFormat,
                               elementDescriptor,
                               this.Delimiter.Value,
                               this.sheetName);
            }
        }
    }
}
