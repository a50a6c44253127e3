/*
 * Passes only when the caller reports exactly one selected sheet; zero, a negative value or any
 * count above one fails with the multiple-sheets message.
 */
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Business rule to make sure multiple sheets are not selected in the selection
    /// </summary>
    internal class MultipleSheetSelectionRule : IBusinessRule
    {
        /// <summary>
        /// Supplied by the caller; the rule does no sheet counting of its own.
        /// </summary>
        private readonly int numberOfSheetsSelected;

        public MultipleSheetSelectionRule(int numberOfSheetsSelected)
        {
            this.numberOfSheetsSelected = numberOfSheetsSelected;
        }

        public RuleResult IsValid()
        {
            bool isValid = false;
            if (this.numberOfSheetsSelected == 1)
            {
                isValid = true;
            }

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.ApplyErrorMultipleSheetsValidation
            };
        }
    }
}
