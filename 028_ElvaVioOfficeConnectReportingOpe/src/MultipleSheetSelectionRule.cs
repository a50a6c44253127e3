/*
 * Passes only when exactly one sheet is selected.
 */
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    internal class MultipleSheetSelectionRule : IBusinessRule
    {
        private readonly int numberOfSheetsSelected;

        public MultipleSheetSelectionRule(int numberOfSheetsSelected)
        {
            this.numberOfSheetsSelected = numberOfSheetsSelected;
        }

        public RuleResult IsValid()
        {
            var valid = false;

            // Zero sheets fail as well as two or more, both with
            // ApplyErrorMultipleSheetsValidation.
            if (this.numberOfSheetsSelected == 1)
            {
                valid =  true;
            }

            return new RuleResult { IsValid = valid, ErrorMessage = valid ? null : Strings.ApplyErrorMultipleSheetsValidation };
        }
    }
}
