/*
 * Business rule that passes only when the apply input has at least one selected element. A null
 * input is rejected when the rule is constructed, and a failure returns the resource message.
 */
using System;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    internal class AtLeastOneElementSelectedRule : IBusinessRule
    {
        private readonly ReportGroupApplyInput input;

        internal AtLeastOneElementSelectedRule(ReportGroupApplyInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public RuleResult IsValid()
        {
            var atLeastOneElement = this.input.SelectedElements.Any();
            return new RuleResult { IsValid = atLeastOneElement, ErrorMessage = atLeastOneElement ? string.Empty : Strings.ApplyErrorAtLeastOneElementMustBeSelected };
        }
    }
}
