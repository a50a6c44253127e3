using ElvaVio.OfficeConnect.Common;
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
    public class UpdateHierarchiesResult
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
        /// Gets the offset result indicating adjustments that were made to the report.
        /// </summary>
        public CellAddressOffsetResult ReportOffsetResult { get; }

        /// <summary>
        /// Gets the update hierarchy process times for each part from the update operation.
        /// </summary>
        public IEnumerable<KeyValuePair<Guid, long>> UpdateHierarchyProcessTimes { get; }


        /// <summary>
        /// ReportOffsetResult and UpdateHierarchyProcessTimes stay null when this overload is used.
        /// </summary>
        internal UpdateHierarchiesResult(
            ReportScope reportScope,
            IEnumerable<ReportMessage> reportMessages)
        {
            ReportScope = reportScope ?? throw new ArgumentNullException(nameof(reportScope));
            ReportMessages = reportMessages ?? throw new ArgumentNullException(nameof(reportMessages));
        }

        internal UpdateHierarchiesResult(
            ReportScope reportScope,
            IEnumerable<ReportMessage> reportMessages,
            CellAddressOffsetResult reportOffsetResult,
            IEnumerable<KeyValuePair<Guid, long>> updateHierarchyProcessTimes)
            :this(reportScope, reportMessages)
        {
            // Unlike scope and messages, the offset result and process times may be null.
            ReportOffsetResult = reportOffsetResult;
            UpdateHierarchyProcessTimes = updateHierarchyProcessTimes;
        }

        /// <summary>
        /// This overload leaves ReportScope null, so readers must not assume a scope is always
        /// present.
        /// </summary>
        internal UpdateHierarchiesResult(
            IEnumerable<ReportMessage> reportMessages,
            CellAddressOffsetResult reportOffsetResult,
            IEnumerable<KeyValuePair<Guid, long>> updateHierarchyProcessTimes)
        {
            ReportMessages = reportMessages ?? throw new ArgumentNullException(nameof(reportMessages));
            ReportOffsetResult = reportOffsetResult;
            UpdateHierarchyProcessTimes = updateHierarchyProcessTimes;
        }
    }
}
