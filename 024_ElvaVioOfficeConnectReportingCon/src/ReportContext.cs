/*
 * Holds the state for one report run: the data instance, default element identities, cached
 * hierarchy result and element result provider, plus a settable report date and criteria options.
 * The context can be limited to a set of rows or a set of columns, but never both, and a null set
 * means no limit. UpdateFromScope copies that limit from a sheet scope. A separately applied
 * hierarchy scope decides which cell addresses count as hierarchy locations.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

#endregion

namespace ElvaVio.OfficeConnect.Reporting.Controller {
    public class ReportContext {
        #region fields

        #region rows

        /// <summary>
        /// Null means no row limit. A non-null value is a HashSet copied from the assigned
        /// sequence, so later changes to the caller's sequence have no effect here.
        /// </summary>
        private HashSet<int> rows;

        private HashSet<int> columns;

        /// <summary>
        /// Null until ApplyHierarchyScope is called. While it is null, no cell counts as a
        /// hierarchy location.
        /// </summary>
        private ReportHierarchyScope hierarchyScope;
        #endregion

        #endregion

        #region getters & setters

        #region DataInstance

        /// <summary>
        ///     The data instance associated with this context.
        /// </summary>
        public DataInstance DataInstance { get; }

        #endregion

        #region HierarchyResult

        /// <summary>
        ///     Reference to cached hierarchy result.
        /// </summary>
        public IHierarchyResult HierarchyResult { get; }

        #endregion

        #region current values

        /// <summary>
        ///     The default element identities for the context.
        /// </summary>
        public IEnumerable<ReportElementIdentity> Defaults { get; }

        /// <summary>
        /// Stays null when the context is built with the three-argument constructor, which never
        /// assigns it.
        /// </summary>
        public IReportElementResultProvider ElementResultProvider { get; }

        #region rows

        public IEnumerable<int> Rows {
            get { return rows; }
            // A non-null value is rejected while a column limit exists, but null can always be
            // assigned. To switch from columns to rows, set Columns to null first.
            set {
                if (value != null && columns != null) {
                    throw new InvalidOperationException(
                        "This context is already restricted to a set of columns. The context can only be restricted to either a set of rows OR a set of columns, not both.");
                }
                rows = (value != null) ? new HashSet<int>(value) : null;
            }
        }
        #endregion

        #region columns
        public IEnumerable<int> Columns {
            get { return columns; }
            set {
                if (value != null && rows != null) {
                    throw new InvalidOperationException(
                        "This context is already restricted to a set of rows. The context can only be restricted to either a set of rows OR a set of columns, not both.");
                }
                columns = (value != null) ? new HashSet<int>(value) : null;
            }
        }
        #endregion

        /// <summary>
        ///     Flag indicates whether a partial scope of the sheet is in consideration, for example when clicking on <c>Refresh</c>
        ///     for a single sheet.
        /// </summary>
        public bool IsPartialScope {
            get { return rows != null || columns != null; }
        }

        public bool ContainsRow(int row) {
            // With no row limit every row counts as contained. For example, if rows is null then
            // any row gives true, and if rows is {3, 5} then ContainsRow(4) gives false.
            return rows?.Contains(row) ?? true;
        }

        public bool ContainsColumn(int column) {
            return columns?.Contains(column) ?? true;
        }

        /// <summary>
        /// The criteria provider options that may apply to the query.
        /// </summary>

        public CriteriaProviderOptions CriteriaProviderOptions { get; set; }

        #endregion

        #endregion

        #region ctor & init

        /// <summary>
        /// Only this constructor requires and sets an element result provider. A null defaults
        /// sequence becomes an empty sequence.
        /// </summary>
        public ReportContext(DataInstance dataInstance, IReportElementResultProvider elementResult, IEnumerable<ReportElementIdentity> defaults, IHierarchyResult hierarchyResult) {
            GeneralUtility.CheckNotNull(dataInstance, nameof(dataInstance));
            GeneralUtility.CheckNotNull(elementResult, nameof(elementResult));

            this.DataInstance = dataInstance;
            this.Defaults = defaults ?? Enumerable.Empty<ReportElementIdentity>();
            this.HierarchyResult = hierarchyResult;
            this.ElementResultProvider = elementResult;
        }

        /// <summary>
        ///     Creates a new report context with the provided data instance and defaults.
        /// </summary>
        public ReportContext(DataInstance dataInstance, IEnumerable<ReportElementIdentity> defaults, IHierarchyResult hierarchyResult) {
            GeneralUtility.CheckNotNull(dataInstance, nameof(dataInstance));

            this.DataInstance = dataInstance;
            this.Defaults = defaults ?? Enumerable.Empty<ReportElementIdentity>();
            this.HierarchyResult = hierarchyResult;
        }

        /// <summary>
        ///     Creates a new instance copying the values from <paramref name="other" />.
        /// </summary>
        public ReportContext(ReportContext other) {
            // Row and column limits and the hierarchy scope are not carried over, so the copy
            // starts with no limits.
            Throw.IfNull(other, nameof(other));

            this.DataInstance = other.DataInstance;
            this.Defaults = other.Defaults;
            this.HierarchyResult = other.HierarchyResult;
            this.ElementResultProvider = other.ElementResultProvider;
            this.ReportDate = other.ReportDate;
            this.CriteriaProviderOptions = other.CriteriaProviderOptions;
        }

        #endregion

        #region context updates

        public DateTime ReportDate { get; set; }

        public void UpdateFromScope(SheetScope scope) {
            if (scope == null) {
                return;
            }

            // Rows is assigned before Columns. If the scope has both rows and columns set, the
            // Columns setter throws after Rows has already been replaced.
            Rows = scope.Rows;
            Columns = scope.Columns;
        }

        public void ApplyHierarchyScope(ReportHierarchyScope scope) {
            hierarchyScope = scope;
        }

        public bool IsIncludedHierarchyLocation(CellAddress cellAddress) {
            // Gives false when no hierarchy scope has been applied.
            return hierarchyScope?.IsHierarchyLocation(cellAddress) ?? false;
        }

        #endregion
    }
}
