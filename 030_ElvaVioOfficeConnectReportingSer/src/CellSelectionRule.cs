/*
 * Fails an apply when at least one selected location is a single cell, more than one item is
 * applied over more than one location, and the item count differs from the location count.
 */
using System;
using System.Linq;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Business Rule to make sure multiple cells are not selected along with a selection property
    /// </summary>
    public class CellSelectionRule : IBusinessRule
    {
        private readonly ApplyActionInput input;

        public CellSelectionRule(ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public RuleResult IsValid()
        {
            bool isValid = true;
            // One cell location among other location types is enough to bring in the count check.
            bool existCellType = input.Locations.Any(l => l.GetCellType() == LocationType.Cell);
            // For example, 3 items over 3 locations passes, 3 items over 2 locations fails, and 1
            // item over 5 locations passes because TotalCount is not above 1.
            if (existCellType && input.TotalCount > 1 && input.TotalLocationCount > 1 && input.TotalLocationCount != input.TotalCount)
            {
                isValid = false;
            }

            return new RuleResult() { IsValid = isValid, ErrorMessage = isValid ? null : Strings.ApplyErrorCellSelectedDoesNotMatchElementCount };
        }
    }
}
