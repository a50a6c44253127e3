using ElvaVio.Common;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Encapsulates a specifc point within a report that represents a range of expansion
    /// and provides any required common criteria to allow/filter elements populated in the range.
    /// </summary>
    public class ReportExpansionCoordinate : ReportCoordinate
    {
        /// <summary>
        /// Gets common criteria that must be apply to all tokens in the range of expansion.
        /// For example, selection in a workbook may produce a retrieve expansion with common
        /// criteria in the form of Years, Accounts, etc... and more restrictive expansion criteria
        /// in the form of Months, Business Units, etc...
        /// This property will only have a value for contextual type ranges.
        /// </summary>
        public ReportElementCriteria CommonCriteria { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has common criteria.
        /// </summary>
        /// <value><c>true</c> if this instance has common criteria; otherwise, <c>false</c>.</value>
        public bool HasCommonCriteria { get { return this.CommonCriteria?.HasCriteria ?? false; } }

        /// <inheritdoc />
        public override IEnumerable<ReportElementType> ElementTypes
        {
            get
            {
                if (this.CommonCriteria != null)
                {
                    // Expansion types come first, then common types; duplicates are not removed.
                    return base.ElementTypes.Concat(this.CommonCriteria.ElementTypes);
                }

                return base.ElementTypes;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportExpansionCoordinate"/> class.
        /// </summary>
        /// <param name="expansionElementIdentities">The element identities contained within the expansion coordinate.</param>
        /// <param name="commonElementIdentities">Common element identities. May be null.</param>
        public ReportExpansionCoordinate(IEnumerable<ReportElementIdentity> expansionElementIdentities, IEnumerable<ReportElementIdentity> commonElementIdentities)
            : base(expansionElementIdentities)
        {
            // A null or empty common set leaves CommonCriteria null, so HasCommonCriteria is
            // false.
            if (!commonElementIdentities.IsNullOrEmpty())
            {
                this.CommonCriteria = new ReportElementCriteria(commonElementIdentities);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportExpansionCoordinate"/> class.
        /// The element criteria will be the union of the expansion criteria and common criteria -
        /// in other words, effectively the entire range of this coordinate.
        /// </summary>
        /// <param name="expansionCriteria">The expansion criteria.</param>
        /// <param name="commonCriteria">The common criteria.</param>
        public ReportExpansionCoordinate(ReportElementCriteria expansionCriteria, ReportElementCriteria commonCriteria)
            : base(expansionCriteria)
        {

            // Stored as given; a null here also makes HasCommonCriteria false.
            this.CommonCriteria = commonCriteria;
        }
    }
}
