using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Holds the result of the Update; it is also the result of a refresh's structure update.
    /// </summary>
    public class UpdateHierarchiesResult : IReportStructureUpdateResult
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
        /// Gets the report cell address offset result.
        /// </summary>
        /// <value>
        /// The report cell address offset result.
        /// </value>
        public CellAddressOffsetResult ReportOffsetResult { get; }

        /// <summary>
        /// Gets the update hierarchy process times.
        /// </summary>
        /// <value>
        /// The update hierarchy process times.
        /// </value>
        public IEnumerable<KeyValuePair<Guid, long>> UpdateHierarchyProcessTimes { get; }

        /// <summary>
        /// Gets the location caches for the sheets as the update left them (set by a refresh's
        /// structure update; null otherwise).
        /// </summary>
        public LocationCacheCollection LocationCacheCollection { get; internal set; }

        /// <summary>
        /// Gets the milliseconds the update took on a sheet.
        /// </summary>
        public long GetStructureUpdateProcessTimes(Guid sheetId) => UpdateHierarchyProcessTimes?.Where(t => t.Key == sheetId).Sum(t => t.Value) ?? 0;

        /// <summary>
        /// Used when there is no offset result and no timings, so both stay null.
        /// </summary>
        internal UpdateHierarchiesResult(ReportScope reportScope, IEnumerable<ReportMessage> reportMessages)
        {
            ReportScope = reportScope ?? throw new ArgumentNullException(nameof(reportScope));
            ReportMessages = reportMessages ?? throw new ArgumentNullException(nameof(reportMessages));
        }

        /// <summary>
        /// Scope and messages are checked by the chained constructor. The offset result and timings
        /// may be null.
        /// </summary>
        internal UpdateHierarchiesResult(ReportScope reportScope,
            IEnumerable<ReportMessage> reportMessages,
            CellAddressOffsetResult reportOffsetResult,
            IEnumerable<KeyValuePair<Guid, long>> updateHierarchyProcessTimes)
            : this(reportScope, reportMessages)
        {
            ReportOffsetResult = reportOffsetResult;
            UpdateHierarchyProcessTimes = updateHierarchyProcessTimes;
        }

        /// <summary>
        /// This form has no scope, so ReportScope stays null and callers must check it before use.
        /// Only the messages are required.
        /// </summary>
        internal UpdateHierarchiesResult(IEnumerable<ReportMessage> reportMessages,
            CellAddressOffsetResult reportOffsetResult,
            IEnumerable<KeyValuePair<Guid, long>> updateHierarchyProcessTimes)
        {
            ReportMessages = reportMessages ?? throw new ArgumentNullException(nameof(reportMessages));
            ReportOffsetResult = reportOffsetResult;
            UpdateHierarchyProcessTimes = updateHierarchyProcessTimes;
        }
    }
}
