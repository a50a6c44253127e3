using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Represents the output of an update range operation.
    /// </summary>
    public class UpdateRangeResult : ReportPresentationResult
    {
        /// <summary>
        /// Creates a new instance of the <see cref="UpdateRangeResult"/> class.
        /// </summary>
        /// <param name="columns">An enumberable object with the updated columns.</param>
        /// <param name="reportMessages">An enumerable object with the report messages found on the update range operation.</param>
        public UpdateRangeResult(IEnumerable<int> columns, IEnumerable<ReportMessage> reportMessages)
            : base(reportMessages) 
        {
            // A null column list is rejected here, so callers can enumerate Columns without a null
            // check; an empty list is accepted.
            Columns = Throw.IfNull(columns, nameof(columns));
        }

        /// <summary>
        /// Gets the indexes for the updated columns.
        /// </summary>
        public IEnumerable<int> Columns { get; }
    }
}
