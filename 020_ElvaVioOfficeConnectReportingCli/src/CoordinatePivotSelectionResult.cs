/*
 * Bundles the outcome of a coordinate pivot selection: the user's row and column choices plus the
 * column, filter and extra start-row element identities. All four values are required at
 * construction and exposed read-only, so a consumer can rely on none of them being null, though
 * any of the sequences may be empty.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class CoordinatePivotSelectionResult
    {
        public CoordinatePivotUserSelection CoordinatePivotUserSelection { get; }
        public IEnumerable<ReportElementIdentity> ColumnElements { get; }
        public IEnumerable<ReportElementIdentity> FilterElements { get; }
        public IEnumerable<ReportElementIdentity> AdditionalElementsToApplyToStartRow { get; }
        /// <summary>
        /// Each argument is checked for null in turn, and the first null one throws
        /// ArgumentNullException with its own parameter name.
        /// </summary>
        public CoordinatePivotSelectionResult(CoordinatePivotUserSelection coordinatePivotUserSelection, IEnumerable<ReportElementIdentity> columnElements, IEnumerable<ReportElementIdentity> filterElements, IEnumerable<ReportElementIdentity> additionalElementsToApplyToStartRow)
        {
            CoordinatePivotUserSelection = coordinatePivotUserSelection ?? throw new ArgumentNullException(nameof(coordinatePivotUserSelection));
            ColumnElements = columnElements ?? throw new ArgumentNullException(nameof(columnElements));
            FilterElements = filterElements ?? throw new ArgumentNullException(nameof(filterElements));
            AdditionalElementsToApplyToStartRow = additionalElementsToApplyToStartRow ?? throw new ArgumentNullException(nameof(additionalElementsToApplyToStartRow));
        }
    }
}
