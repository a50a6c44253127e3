using System;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Contains extension methods for report options object.
    /// </summary>
    public static class ReportOptionsExtensions
    {
        /// <summary>
        /// Copy settings from <paramref name="applicationSettings"/> to <paramref name="reportOptions"/>.
        /// </summary>
        /// <param name="reportOptions">The report options object to update.</param>
        /// <param name="applicationSettings">The application settings to update from.</param>
        /// <returns><paramref name="reportOptions"/> with settings updated.</returns>
        public static ReportOptions ReadSettings(this ReportOptions reportOptions, IApplicationSettings applicationSettings)
        {
            if (reportOptions == null)
            {
                throw new ArgumentNullException(nameof(reportOptions));
            }

            if (applicationSettings == null)
            {
                throw new ArgumentNullException(nameof(applicationSettings));
            }

            // Only these settings are copied; relative dates, autofit, highlighting and unknown
            // filters keep the values already on the options.
            reportOptions.DisplayZeroForBlank = applicationSettings.DisplayZeroForNoDataDefault;
            reportOptions.ClearDataOnSave = applicationSettings.ClearDataOnSave;
            reportOptions.Rounding = applicationSettings.Rounding;
            reportOptions.ExploreOptions.RefreshOnExpand = applicationSettings.RefreshOnExpand;
            reportOptions.ExploreOptions.UpdateExpandedElementsOnRefresh = applicationSettings.UpdateExpandedElementsOnRefresh;
            reportOptions.UpdateReportGroupsOnRefresh = applicationSettings.UpdateReportGroupsOnRefresh;

            return reportOptions;
        }
    }
}
