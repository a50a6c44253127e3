using System;

using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Container for the data available in a hierarchy table node.
    /// </summary>
    internal class HierarchyNode
    {
        /// <summary>
        /// Gets the report criteria for the node.
        /// </summary>
        public ReportCriteria Criteria { get; }

        /// <summary>
        /// Gets the correlation id for the node.
        /// </summary>
        public int CorrelationId { get; }

        /// <summary>
        /// Gets the expansion info; may be null indicating the node is not expanded.
        /// </summary>
        public PartExpansionInfo ExpansionInfo { get; }

        /// <summary>
        /// Gets a value indicating whether the node has an expansion.
        /// </summary>
        public bool IsExpanded => ExpansionInfo != null;

        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchyNode"/> class.
        /// </summary>
        public HierarchyNode(DataInstance instance, ReportCriteria criteria, int correlationId)
        {
            // The instance is required but not stored; it is only checked for null.
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            Criteria = criteria ?? throw new ArgumentNullException(nameof(criteria));
            CorrelationId = correlationId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchyNode"/> class.
        /// </summary>
        public HierarchyNode(DataInstance instance, ReportCriteria criteria, PartExpansionInfo expansionInfo, int correlationId) :
            this(instance, criteria, correlationId)
        {
            // This overload always makes an expanded node; the other one leaves ExpansionInfo
            // null, so IsExpanded is false there.
            ExpansionInfo = expansionInfo ?? throw new ArgumentNullException(nameof(expansionInfo));
        }
    }
}
