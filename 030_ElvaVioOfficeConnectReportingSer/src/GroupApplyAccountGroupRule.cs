/*
 * Fails the apply whenever the input carries group elements, as counted by GroupElementCount, and
 * returns the message for an account group applied on a report group.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Business rule to prevent applying account groups to an existing report group
    /// </summary>
    internal class GroupApplyAccountGroupRule : IBusinessRule
    {
        private readonly ApplyActionInput input;

        public GroupApplyAccountGroupRule(ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public RuleResult IsValid()
        {
            bool isValid = true;
            // Any count above zero fails, so a single group element is enough; a count of zero
            // passes.
            if (input.GroupElementCount > 0)
            {
                isValid = false;
            }

            return new RuleResult() { IsValid = isValid, ErrorMessage = isValid ? null : Strings.ApplyErrorAccountGroupAppliedOnReportGroup };
        }
    }
}
