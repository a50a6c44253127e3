using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// The business rule for replacing an element with a secondary element that 
    /// would cause it to becomes its primary parent.
    /// This would be the reverse of expanding the group, and thus not allowed.
    /// </summary>
    /// <remarks>
    /// E.g. expanding Department Set By Location restricted to US|CAN. Now replace CAN with "INC - Corporate total".
    /// That replaced member should be an error.
    /// This rule now does not allow replacing a child with its parent, we might want
    /// something more complex, e.g. allow the replacement of a child with a parent if it
    /// does not make it revert to being an average. This will do non-obvious things in
    /// cases of multiple hierarchies, e.g. replacing a "Engineering" with "Engineering
    /// test" could make this member a child of "All Departments" instead.
    /// </remarks>
    internal class ReportGroupReplaceSecondaryWithPrimaryRule : IBusinessRule
    {
        private readonly ReplaceActionInput input;

        private readonly ReportGroup reportGroup;

        /// <summary>
        /// Initialize ReportGroupReplaceSecondaryWithPrimaryRule
        /// </summary>
        /// <param name="input">The replace input parameter.</param>
        /// <param name="reportGroup">The ReportGroup.</param>
        public ReportGroupReplaceSecondaryWithPrimaryRule(ReplaceActionInput input, ReportGroup reportGroup)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            this.reportGroup = reportGroup ?? throw new ArgumentNullException(nameof(reportGroup));
        }

        /// <summary>
        /// Verifies that after replacing, there will not secondary members elements that would be parents to primary ones.
        /// </summary>
        /// <returns>Returns a business rule result.</returns>
        public RuleResult IsValid()
        {
            bool isValid = true;

            if (input.NewIdentities.IsNullOrEmpty() is false)
            {
                var sourcePrimaryEntityIdentities = new HashSet<EntityIdentity>(
                    reportGroup.PrimaryElementSets.SelectMany(s => s));
                // A new identity that is already primary would duplicate a primary member. The
                // parent check below runs only if this passes.
                isValid = !sourcePrimaryEntityIdentities.Overlaps(input.NewIdentities);

                if (isValid)
                {
                    // Only the first primary identity is looked up. Any child of its node counts
                    // as forbidden, and a missing node forbids nothing.
                    var selfAndParent = input.ReportElementResultProvider.GetNode(reportGroup.PrimaryEntityIdentities.FirstOrDefault());
                    // Children without a value add a null identity to the set. A null is never
                    // matched unless the new identities contain null.
                    var cannotSelect = new HashSet<EntityIdentity>(selfAndParent?.Children.Select(n => n.Value?.Id) ?? Enumerable.Empty<EntityIdentity>());
                    isValid = !cannotSelect.Overlaps(input.NewIdentities);
                }
            }

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? (string)null : Strings.NoReplacementMadeBecauseItWouldBreakGroupMessage
            };
        }
    }
}
