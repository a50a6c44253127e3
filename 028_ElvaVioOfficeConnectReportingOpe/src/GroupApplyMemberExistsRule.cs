/*
 * Rejects an apply to a report group when any entity being applied is already an element of that
 * group.
 */
using System;

using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    internal class GroupApplyMemberExistsRule : IBusinessRule
    {
        private readonly ApplyActionInput input;
        private readonly ReportGroup reportGroup;

        public GroupApplyMemberExistsRule(
            ApplyActionInput input,
            ReportGroup reportGroup)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            // Both the input and the target group are required, since IsValid reads each of them.
            this.reportGroup = reportGroup ?? throw new ArgumentNullException(nameof(reportGroup));

        }

        public RuleResult IsValid()
        {
            var valid = true;
            // Scans the identities in order and stops at the first one the group already contains;
            // an empty list passes.
            foreach (var eii in input.EntityIdentityInfoList)
            {
                if (reportGroup.ContainsElement(eii.Identity))
                {
                    valid = false;
                    break;
                }
            }

            return new RuleResult
            {
                IsValid = valid,
                ErrorMessage = valid ? null : Strings.ApplyErrorPrimaryMemberAlreadyExist
            };
        }
    }
}
