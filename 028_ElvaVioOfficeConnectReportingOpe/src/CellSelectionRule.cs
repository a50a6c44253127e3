/*
 * Rejects a cell-type selection whose location count differs from the element count once both
 * counts exceed one.
 */
using System;
using System.Linq;

using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public class CellSelectionRule : IBusinessRule
    {
        private readonly ApplyActionInput input;

        public CellSelectionRule(ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public RuleResult IsValid()
        {
            var valid = true;
            // A single Cell-typed location is enough to treat the whole selection as a cell
            // selection.
            var isCellSelection = input.Locations.Any(l => LocationHelper.GetCellType(l) == LocationType.Cell);
            // Example: 3 cells with 2 elements fails, while 3 cells with 3 elements or 1 cell with
            // 5 elements passes, because the counts must match only when both are above one.
            if (isCellSelection && input.TotalCount > 1 && input.TotalLocationCount > 1 && input.TotalLocationCount != input.TotalCount)
            {
                valid = false;
            }

            return new RuleResult
                {
                    IsValid = valid,
                    ErrorMessage = valid
                                       ? null
                                       : Strings.ApplyErrorCellSelectedDoesNotMatchElementCount
                };
        }
    }
}
