/*
 * Fails an apply whose input has no selected elements and returns the localized error message,
 * otherwise passes with an empty message; ApplyReportGroupService adds it to its rule list only
 * when it has data to apply.
 */
using System;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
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
            // A single selected element is enough to pass, and Enumerable.Any throws if
            // SelectedElements is null.
            var isValid = this.input.SelectedElements.Any();

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? string.Empty : Strings.ApplyErrorAtLeastOneElementMustBeSelected,
            };
        }
    }
}
