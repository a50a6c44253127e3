using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Holds the result of the Update.
    /// </summary>
    public class UpdateGroupsResult
    {
        /// <summary>
        /// Gets the resolved scopes.
        /// </summary>
        public ReportScope ReportScope { get; }

        /// <summary>
        /// Gets the report messages.
        /// </summary>
        /// <value>
        /// The report messages.
        /// </value>
        public IEnumerable<ReportMessage> ReportMessages { get; }

        /// <summary>
        /// Gets the update group process times.
        /// </summary>
        /// <value>
        /// The update group process times.
        /// </value>
        public IEnumerable<KeyValuePair<Guid, long>> UpdateGroupProcessTimes { get; }

        /// <summary>
        /// All three values are required, so a group refresh result always carries a scope,
        /// messages and timings, though the sequences may be empty. Each timing pairs an id with a
        /// number whose unit is not shown.
        /// </summary>
        internal UpdateGroupsResult(ReportScope reportScope, IEnumerable<ReportMessage> reportMessages, IEnumerable<KeyValuePair<Guid, long>> updateGroupProcessTimes)
        {
            ReportScope = reportScope ?? throw new ArgumentNullException(nameof(reportScope));
            ReportMessages = reportMessages ?? throw new ArgumentNullException(nameof(reportMessages));
            UpdateGroupProcessTimes = updateGroupProcessTimes ?? throw new ArgumentNullException(nameof(updateGroupProcessTimes));
        }
    }
}
