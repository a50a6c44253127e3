/*
 * When group elements are being applied, requires exactly one location and that every selected
 * location has column index 0; with no group elements the rule passes.
 */
using System;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    ///  Checks to make sure there is a single cell selected when element needs to be applied
    /// </summary>
    internal class GroupElementRule : IBusinessRule
    {
        private readonly ApplyActionInput input;

        public GroupElementRule(ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public RuleResult IsValid()
        {
            bool isValid = true;
            // True only when TotalLocationCount is exactly 1.
            bool multipleColumnSelected = input.TotalLocationCount == 1;
            if (input.GroupElementCount > 0)
            {
                // Column 0 is checked on every location's cell address, so a single location in
                // any other column fails; for example, one location at column 2 fails even though
                // the count test passes.
                if (!multipleColumnSelected || !input.Locations.All(x => x.GetCellAddress().Column == 0))
                {
                    isValid = false;
                }
            }

            return new RuleResult() { IsValid = isValid, ErrorMessage = isValid ? null : Strings.ApplyErrorOneRowMustBeSelectedWhenApplyingGroupElements };
        }
    }
}
