using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Result of presenting report values in the grid: the report messages raised while writing.
    /// </summary>
    public class ReportPresentationResult
    {
        public ReportPresentationResult(IEnumerable<ReportMessage> reportMessages)
        {
            ReportMessages = Throw.IfNull(reportMessages, nameof(reportMessages));
        }

        public IEnumerable<ReportMessage> ReportMessages { get; }

        /// <summary>
        /// Joins the messages of several results into one result; an empty sequence gives a result
        /// with no messages.
        /// </summary>
        public static ReportPresentationResult Combine(IEnumerable<ReportPresentationResult> results)
        {
            Throw.IfNull(results, nameof(results));

            return new ReportPresentationResult(results.Where(r => r != null).SelectMany(r => r.ReportMessages).ToArray());
        }
    }
}
