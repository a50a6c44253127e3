using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services.Validations.Apply
{
    /// <summary>
    /// This business rule ensures that the expansion industry performed when using the Apply command doesn't exceed the limits of a sheet.
    /// </summary>
    public class RowOrColumnLimitsExceededRule : IBusinessRule
    {
        private readonly bool isGroupAction;
        private readonly int entityCount;
        private readonly int maxRows;
        private readonly int maxColumns;
        private readonly int lastUsedRow;
        private readonly int lastUsedColumn;
        private readonly IEnumerable<ILocationInfo> selectedLocations;

        /// <summary>
        /// Initializes a new instance of the <see cref="RowOrColumnLimitsExceededRule"/> class.
        /// </summary>
        /// <param name="selectedLocations">The selected locations.</param>
        /// <param name="isGroupAction">if set to <c>true</c> [is group action].</param>
        /// <param name="entityCount">The entity count.</param>
        /// <param name="lastUsedRow">The last used row.</param>
        /// <param name="lastUsedColumn">The last used column.</param>
        /// <param name="maxRows">The max rows.</param>
        /// <param name="maxColumns">The max columns.</param>
        public RowOrColumnLimitsExceededRule(IEnumerable<ILocationInfo> selectedLocations, bool isGroupAction, int entityCount, int lastUsedRow, int lastUsedColumn, int maxRows, int maxColumns)
        {
            this.selectedLocations = selectedLocations;
            this.isGroupAction = isGroupAction;
            this.entityCount = entityCount;
            this.maxRows = maxRows;
            this.maxColumns = maxColumns;
            this.lastUsedRow = lastUsedRow;
            this.lastUsedColumn = lastUsedColumn;
        }

        /// <summary>
        /// Validates that expanding apply doesn't exceed the limits of a sheet and returns whether it's valid or not.
        /// </summary>
        /// <returns>A RuleResult indicating validity and containing an error message if invalid.</returns>
        public RuleResult IsValid()
        {
             // Check for invalid expansion for rows/columns
            var ruleResult = new RuleResult { IsValid = true, ErrorMessage = null };
            // With no selection there is nothing to expand, so the result is valid.
            if (selectedLocations.IsNullOrEmpty())
            {
                return ruleResult;
            }

            IEnumerable<CellAddress> addresses = selectedLocations.Select(x => LocationHelper.GetCellAddress(x));
            var firstAddress = addresses.First();
            // Mixed or block selections are not checked and pass.
            if (!firstAddress.IsColumn && !firstAddress.IsRow)  // Only do validation if we are on the same axis
            {
                return ruleResult;
            }

            int numSelectedRows = 0;
            var maxLocation = CellAddress.Empty;
            // Uses the largest address because growth is measured from the far edge of the
            // selection.
            foreach (CellAddress address in addresses)  // Don't use max because first valid CellAddress isn't CellAddress.Empty, it's the first selected cell
            {
                if (address > maxLocation)
                {
                    maxLocation = address;
                }
                numSelectedRows++;
            }

            // A single selected cell outside a group action is always allowed.
            if (numSelectedRows == 1 && !isGroupAction)
            {
                return ruleResult;
            }

            // Net growth. For example, 3 selected rows expanding to 10 entities add 7, so a last
            // row of 1040000 fails when maxRows is 1048576... since 1040007 is within it, it
            // passes.
            int extra = entityCount - numSelectedRows;
            bool validActionOnVisibleSheet = maxLocation.IsRow ? maxLocation.Row + extra <= maxRows : maxLocation.Column + extra <= maxColumns;

            // Outside group actions only the visible check applies; a failing visible check also
            // returns here.
            if (!validActionOnVisibleSheet || !isGroupAction)
            {
                return new RuleResult
                           {
                               IsValid = validActionOnVisibleSheet,
                               ErrorMessage = validActionOnVisibleSheet ? null : Strings.ApplyLimitedBySheetLimitsMessage
                           };
            }

            // Row Apply is allowed if possible on non-visible rows, but show error if it fails
            bool hiddenRowActionAllowed = maxLocation.IsRow ? lastUsedRow + entityCount <= maxRows : lastUsedColumn + entityCount <= maxColumns;
            return new RuleResult
                       {
                           IsValid = hiddenRowActionAllowed,
                           ErrorMessage = hiddenRowActionAllowed ? null : Strings.ApplyLimitedBySheetLimitsMessage
                       };
        }
    }
}
