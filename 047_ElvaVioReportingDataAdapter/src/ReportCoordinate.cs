using System;
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A coordinate of a report request: the criteria of one row, column or single cell.
    /// </summary>
    public class ReportCoordinate
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportCoordinate"/> class.
        /// </summary>
        /// <param name="elementIdentities">The element identities of the coordinate.</param>
        public ReportCoordinate(IEnumerable<ReportElementIdentity> elementIdentities)
            : this(new ReportElementCriteria(elementIdentities))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportCoordinate"/> class.
        /// </summary>
        /// <param name="criteria">The criteria of the coordinate.</param>
        public ReportCoordinate(ReportElementCriteria criteria)
        {
            this.Criteria = criteria ?? throw new ArgumentNullException(nameof(criteria));
        }

        /// <summary>
        /// Gets the criteria of the coordinate.
        /// </summary>
        public ReportElementCriteria Criteria { get; }

        /// <summary>
        /// Gets the element types the coordinate uses.
        /// </summary>
        public virtual IEnumerable<ReportElementType> ElementTypes => this.Criteria.ElementTypes;
    }
}
