/*
 * Blocks the apply whenever the input carries any group elements, and reports that an account
 * group cannot be applied to a report group.
 */
using System;

using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    internal class GroupApplyAccountGroupRule : IBusinessRule
    {
        private readonly ApplyActionInput input;

        public GroupApplyAccountGroupRule(ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public RuleResult IsValid()
        {
            var valid = true;

            // A count of zero passes; one or more fails with no further checks.
            if (input.GroupElementCount > 0)
            {
                valid = false;
            }

            return new RuleResult
            {
                IsValid = valid,
                ErrorMessage = valid ? null : Strings.ApplyErrorAccountGroupAppliedOnReportGroup
            };
        }
    }
}
