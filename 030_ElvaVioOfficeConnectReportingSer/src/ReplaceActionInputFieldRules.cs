using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Find and Replace Entities Differ Field rule
    /// This rule verifies find and replace entities are different.  
    /// </summary>
    /// <seealso cref="ElvaVio.OfficeConnect.Reporting.Services.IBusinessRule" />
    internal class FindAndReplaceEntitiesDifferRule : IBusinessRule
    {
        /// <summary>
        /// The find identities
        /// </summary>
        private readonly IEnumerable<EntityIdentity> findIdentities;

        /// <summary>
        /// The replace identities
        /// </summary>
        private readonly IEnumerable<EntityIdentity> replaceIdentities;

        /// <summary>
        /// Initializes a new instance of the <see cref="FindAndReplaceEntitiesDifferRule" /> class.
        /// </summary>
        /// <param name="findIdentities">The find identities.</param>
        /// <param name="replaceIdentities">The replace identities.</param>
        /// <exception cref="System.ArgumentNullException">findIdentities</exception>
        public FindAndReplaceEntitiesDifferRule(IEnumerable<EntityIdentity> findIdentities, IEnumerable<EntityIdentity> replaceIdentities)
        {
            if (findIdentities == null)
            {
                throw new ArgumentNullException(nameof(findIdentities));
            }

            this.findIdentities = findIdentities;
            // Replace identities may be null; IsValid treats null or empty as nothing to compare
            // and passes.
            this.replaceIdentities = replaceIdentities;
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </returns>
        public RuleResult IsValid()
        {
            var isValid = true;
            // SetEquals ignores order and duplicates, so find [A, B] with replace [B, A, A] counts
            // as the same selection and is rejected.
            if (!this.replaceIdentities.IsNullOrEmpty() && new HashSet<EntityIdentity>(this.findIdentities).SetEquals(this.replaceIdentities))
            {
                isValid = false;
            }

            return new RuleResult { IsValid = isValid, ErrorMessage = isValid ? null : Strings.FindReplaceSameSelection };
        }
    }

    /// <summary>
    /// This rule validates that ReportGroup's existing EntityIdentities (primary or secondary entities)
    /// is not getting replaced with entities that appear in the primary entities set, without being replaced as part of the same operation.
    /// For example, consider a ReportGroup with a primary set of ['Acc_A' (Account Name), 'Acc_A_Desc' (Account Description)]. 
    /// We don't want to allow selecting 'Acc_A_Desc' in the Replace With dropdown, since after replacing, the primary set will have 2 items with the same EntityIdentity ('Acc_A_Desc'), which breaks the report.
    /// For similar reasons, we don't want to allow selecting Description fields in the Replace dropdown if the item appears more than once in the primary set (even if the Replace With is also a Description field).
    /// This will cause some inconvenience for users that want to change Account from Velocity to Financial Reporting for example (they'll have to do the replacement in two steps).
    /// </summary>
    /// <seealso cref="ElvaVio.OfficeConnect.Reporting.Services.IBusinessRule" />
    internal class ReportGroupReplacePrimaryMemberRule : IBusinessRule
    {
        /// <summary>
        /// The input
        /// </summary>
        private readonly ReplaceActionInput input;

        /// <summary>
        /// The report group
        /// </summary>
        private readonly ReportGroup reportGroup;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupReplacePrimaryMemberRule" /> class.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="reportGroup">The report group.</param>
        public ReportGroupReplacePrimaryMemberRule(ReplaceActionInput input, ReportGroup reportGroup)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            this.reportGroup = reportGroup ?? throw new ArgumentNullException(nameof(reportGroup));
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </returns>
        public RuleResult IsValid()
        {
            var isValid = true;
            // With no new identities nothing is replaced, so the group cannot be broken and the
            // rule passes.
            if (!this.input.NewIdentities.IsNullOrEmpty())
            {
                // All primary element sets are flattened into one set so a match in any of them
                // counts.
                var primarySetIdentities = new HashSet<EntityIdentity>(this.reportGroup.PrimaryElementSets.SelectMany(s => s).Except(this.input.ExistingIdentities));
                // Fails if any new identity is repeated or is already in a primary set other than
                // the identities being replaced.
                isValid = this.input.NewIdentities.Distinct().Count() == this.input.NewIdentities.Count()
                    && !primarySetIdentities.Overlaps(this.input.NewIdentities);
            }

            return new RuleResult { IsValid = isValid, ErrorMessage = isValid ? null : Strings.NoReplacementMadeBecauseItWouldBreakGroupMessage };
        }
    }

    /// <summary>
    /// Report Group Replace Secondary With Primary Rule.
    /// The rule checks if the new entity, that we are replacing with, overlaps with any of the entities in PrimarySet
    /// Such behavior would make it tough to perform a replace inside a Report Group row and cause ReportGroup to Break. 
    /// </summary>
    /// <seealso cref="IBusinessRule" />
    internal class ReportGroupReplaceSecondaryWithPrimaryRule : IBusinessRule
    {
        /// <summary>
        /// The input
        /// </summary>
        private readonly ReplaceActionInput input;

        /// <summary>
        /// The report group
        /// </summary>
        private readonly ReportGroup reportGroup;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupReplaceSecondaryWithPrimaryRule" /> class.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="reportGroup">The report group.</param>
        public ReportGroupReplaceSecondaryWithPrimaryRule(ReplaceActionInput input, ReportGroup reportGroup)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            this.reportGroup = reportGroup ?? throw new ArgumentNullException(nameof(reportGroup));
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </returns>
        public RuleResult IsValid()
        {
            var isValid = true;
            
            // Same guard as the primary-member rule: no new identities means nothing to check.
            if (!this.input.NewIdentities.IsNullOrEmpty())
            {
                var primarySetIdentities = new HashSet<EntityIdentity>(this.reportGroup.PrimaryElementSets.SelectMany(s => s));
                // First check: a new identity that already sits in a primary set would duplicate
                // it, e.g. primary [A, A_Desc] and new [A_Desc].
                isValid = !primarySetIdentities.Overlaps(this.input.NewIdentities);
                
                // The second check runs only if the first passed, so the node lookup is skipped
                // when the result is already known.
                if (isValid)
                {
                    // Only the first primary entity identity is looked up; a group with none
                    // passes a default value to GetNode.
                    ReportElementNode primarySetNode = this.input.ReportElementResultProvider.GetNode(this.reportGroup.PrimaryEntityIdentities.FirstOrDefault());
                    // If the node is null an empty set is used, so no child values are compared.
                    var primaryValues = new HashSet<EntityIdentity>(primarySetNode?.Children.Select(n => n.Value?.Id) ?? Enumerable.Empty<EntityIdentity>());
                    // Also rejects new identities that are child values of the primary node, not
                    // only members of the primary sets.
                    isValid = !primaryValues.Overlaps(this.input.NewIdentities);
                }
            }

            return new RuleResult { IsValid = isValid, ErrorMessage = isValid ? null : Strings.NoReplacementMadeBecauseItWouldBreakGroupMessage };
        }
    }
}
