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
    /// The business rule for replacing an element with an element from the existing PrimaryElementSet.
    /// </summary>
    internal class ReportGroupReplacePrimaryMemberRule : IBusinessRule
    {
        private readonly ReplaceActionInput input;

        private readonly ReportGroup reportGroup;

        /// <summary>
        /// Initialize ReportGroupReplacePrimaryMemberRule
        /// </summary>
        /// <param name="input">The replace input parameter.</param>
        /// <param name="reportGroup">The ReportGroup.</param>
        public ReportGroupReplacePrimaryMemberRule(ReplaceActionInput input, ReportGroup reportGroup)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            this.reportGroup = reportGroup ?? throw new ArgumentNullException(nameof(reportGroup));
        }

        /// <summary>
        /// Verify that after replacing is done, the primary member set will not contain duplicate and the order is maintain as before.
        /// </summary>
        /// <returns>Returns a business rule result.</returns>
        public RuleResult IsValid()
        {
            bool isValid = true;

            // The check runs only when there are new identities. With none the rule passes
            // whatever the existing identities are.
            if (input.NewIdentities.IsNullOrEmpty() is false)
            {
                var sourcePrimaryEntityIdentities = new HashSet<EntityIdentity>(
                    reportGroup.PrimaryElementSets.SelectMany(s => s).Except(input.ExistingIdentities));

                // This fails when any new identity is repeated or already belongs to a primary element
                // set of the group other than the identities being replaced.
                isValid = input.NewIdentities.Distinct().Count() == input.NewIdentities.Count()
                    && !sourcePrimaryEntityIdentities.Overlaps(input.NewIdentities);
            }

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? (string)null : Strings.NoReplacementMadeBecauseItWouldBreakGroupMessage
            };
        }
    }
}
