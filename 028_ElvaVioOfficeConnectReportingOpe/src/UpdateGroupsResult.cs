using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Provides the results from updating parts in a report
    /// </summary>
    public class UpdateGroupsResult
    {
        /// <summary>
        /// Gets the report scope that was updated.
        /// </summary>
        public ReportScope ReportScope { get; }

        /// <summary>
        /// Gets any report messages from the update operation.
        /// </summary>
        public IEnumerable<ReportMessage> ReportMessages { get; }

        /// <summary>
        /// Gets the update process times for each part from the update operation.
        /// </summary>
        public IEnumerable<KeyValuePair<Guid, long>> UpdateGroupProcessTimes { get; }

        /// <summary>
        /// All three values are required. An empty sequence is accepted, but null throws.
        /// </summary>
        internal UpdateGroupsResult(ReportScope reportScope, IEnumerable<ReportMessage> reportMessages, IEnumerable<KeyValuePair<Guid, long>> updateGroupProcessTimes)
        {
            ReportScope = reportScope ?? throw new ArgumentNullException(nameof(reportScope));
            ReportMessages = reportMessages ?? throw new ArgumentNullException(nameof(reportMessages));
            UpdateGroupProcessTimes = updateGroupProcessTimes ?? throw new ArgumentNullException(nameof(updateGroupProcessTimes));
        }
    }
}
