using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// The user's choice for creating repeating reports: the elements to repeat the report for,
    /// how to name the sheets and whether to refresh them.
    /// </summary>
    public class RepeatingReportSelectionResult
    {
        /// <summary>
        /// The result of a cancelled or impossible selection.
        /// </summary>
        public static readonly RepeatingReportSelectionResult Failed = new RepeatingReportSelectionResult();

        private RepeatingReportSelectionResult()
        {
            SelectedIdentities = Enumerable.Empty<ReportElementIdentity>();
        }

        public RepeatingReportSelectionResult(RepeatingReportNameFormat repeatingReportNameFormat, IEnumerable<ReportElementIdentity> selectedIdentities, bool shouldRefreshReports)
        {
            RepeatingReportNameFormat = repeatingReportNameFormat;
            SelectedIdentities = selectedIdentities ?? Enumerable.Empty<ReportElementIdentity>();
            ShouldRefreshReports = shouldRefreshReports;
            IsSuccessful = true;
        }

        public bool IsSuccessful { get; }

        public RepeatingReportNameFormat RepeatingReportNameFormat { get; }

        public IEnumerable<ReportElementIdentity> SelectedIdentities { get; }

        public bool ShouldRefreshReports { get; }
    }
}
