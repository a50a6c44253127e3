using System.Collections.Generic;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Helper class with constants used for Workbooks.
    /// </summary>
    public static class WorkbookConstants
    {
        /// <summary>
        /// The custom document property identifier.
        /// </summary>
        public const string DocumentIdPropertyName = "AdaptiveDocumentId";

        /// <summary>
        /// Custom document property name for the reporting engine version used to generate the document.
        /// </summary>
        public const string ReportingVersion = "AdaptiveReportingVersion";

        /// <summary>
        /// Custom document property name for the reporting engine revision used to generate the document.
        /// </summary>
        public const string ReportingRevision = "AdaptiveReportingRevision";

        /// <summary>
        /// Current workbook document version.
        /// </summary>
        public const int LatestWorkbookVersion = 5;

        /// <summary>
        /// Current workbook document revision.
        /// </summary>
        public const int LatestWorkbookRevision = 0;

        /// <summary>
        /// A read-only enumerable of all supported location categories.
        /// </summary>
        public static readonly IEnumerable<LocationCategory> LocationCategories = new LocationCategory[] 
        {
            LocationInfo.DefaultLocationCategory,
            LocationInfo.HighlightCategory,
        };
    }
}
