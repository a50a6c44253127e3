using System;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Business rule to make sure that selection types are consistent
    /// </summary>
    internal class TreeItemSelectionRule : IBusinessRule
    {
        private readonly ApplyActionInput input;

        public TreeItemSelectionRule(ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public RuleResult IsValid()
        {
            bool isValid = true;
            bool multipleColumnSelected = input.TotalLocationCount == 1;
            // Fails when nothing is chosen, any item is not selectable, items that allow and
            // prevent multiple per coordinate are mixed (except one of each on a single location),
            // or a single location gets more than one preventing item.
            if (input.TotalCount == 0 || input.NonSelectableItemCount > 0 ||
                ((input.AllowMultiplePerCoordinateCount > 0 && input.PreventMultiplePerCoordinateCount > 0
                    && !(multipleColumnSelected && input.AllowMultiplePerCoordinateCount == 1 && input.PreventMultiplePerCoordinateCount == 1)) ||
                (multipleColumnSelected && input.PreventMultiplePerCoordinateCount > 1)))
            {
                isValid = false;
            }

            return new RuleResult() { IsValid = isValid, ErrorMessage = isValid ? null : Strings.ApplyInvalidTreeItemSelection };
        }
    }
}
