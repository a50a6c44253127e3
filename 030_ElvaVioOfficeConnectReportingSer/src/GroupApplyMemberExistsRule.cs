/*
 * Fails the apply when any entity in the input's identity list is already an element of the given
 * report group, checking each identity against the group in list order.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Business rule to prevent applying a report group containing any existing report elements
    /// </summary>
    internal class GroupApplyMemberExistsRule : IBusinessRule
    {
        private readonly ApplyActionInput input;
        private readonly ReportGroup reportGroup;

        public GroupApplyMemberExistsRule(ApplyActionInput input, ReportGroup reportGroup)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            // Both the input and the group must be supplied at construction, so IsValid never
            // works on a missing group.
            this.reportGroup = reportGroup ?? throw new ArgumentNullException(nameof(reportGroup));
        }

        public RuleResult IsValid()
        {
            bool isValid = true;
            // Stops at the first identity the group already contains; an empty identity list
            // leaves the rule passing.
            foreach (var entity in input.EntityIdentityInfoList)
            {
                if (this.reportGroup.ContainsElement(entity.Identity))
                {
                    isValid = false;
                    break;
                }
            }

            return new RuleResult() { IsValid = isValid, ErrorMessage = isValid ? null : Strings.ApplyErrorPrimaryMemberAlreadyExist };
        }
    }
}
