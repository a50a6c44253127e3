/*
 * Requires that a selection holding group elements be a single location in column 0.
 */
using System;
using System.Linq;

using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    internal class GroupElementRule : IBusinessRule
    {
        private readonly ApplyActionInput input;

        public GroupElementRule(ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public RuleResult IsValid()
        {
            var valid = true;

            // Only consulted when group elements are present; selections without them always pass.
            var noOfLocation = input.TotalLocationCount == 1;
            if (input.GroupElementCount > 0)
            {
                // Example: one location at column 0 passes, while one location at column 3, or two
                // locations, fails. The count comes from TotalLocationCount, while the column test
                // reads every entry in Locations.
                if (!noOfLocation || !input.Locations.All(x => LocationHelper.GetCellAddress(x).Column == 0))
                {
                    valid = false;
                }
            }

            return new RuleResult
            {
                IsValid = valid,
                ErrorMessage = valid
                    ? null
                    : Strings.ApplyErrorOneRowMustBeSelectedWhenApplyingGroupElements
            };
        }
    }
}
