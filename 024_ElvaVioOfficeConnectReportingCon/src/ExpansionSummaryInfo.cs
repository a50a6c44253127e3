using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Contains information about the defined expansion for a single coordinates. In this version the information is limited to the list
    /// of common elements and hierarchy options.
    /// </summary>
    public class ExpansionSummaryInfo
    {
        /// <summary>
        /// Gets the common elements.
        /// </summary>
        public IEnumerable<ReportElementIdentity> CommonElements { get; }

        /// <summary>
        /// Gets the hierarchy options.
        /// </summary>
        public HierarchyOptions HierarchyOptions { get; }

        /// <summary>
        /// Gets a value indicating whether this is a dynamic expansion.
        /// </summary>
        public bool IsDynamicExpansion => this.HierarchyOptions?.IsDynamic ?? false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpansionSummaryInfo"/> class.
        /// </summary>
        /// <param name="commonElements">The list of common elements.</param>
        /// <param name="hierarchyOptions">The hierarchy options.</param>
        public ExpansionSummaryInfo(IEnumerable<ReportElementIdentity> commonElements, HierarchyOptions hierarchyOptions)
        {
            // The sequence is stored as given, neither copied nor checked, so null or a lazily
            // evaluated sequence reaches callers unchanged.
            this.CommonElements = commonElements;
            // A null value is allowed here; IsDynamicExpansion then reports false instead of
            // throwing.
            this.HierarchyOptions = hierarchyOptions;
        }
    }
}
