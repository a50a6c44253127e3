using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Operations.Validations.Apply
{
    /// <summary>
    /// Defines the rule that might throw an error due to exceed the limits of rows and columns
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
        /// Instantiate a new instance of RowOrColumnLimitsExceededRule
        /// </summary>
        /// <param name="selectedLocations">Instance of RowInfo</param>
        /// <param name="isGroupAction">Define the isGroupAction is true or false</param>
        /// <param name="entityCount">Represents the entity count /param>
        /// <param name="lastUsedRow">Represents the lastUsedRow /param>
        /// <param name="lastUsedColumn">Represents the lastUsedColumn /param>
        /// <param name="maxRows">Represents the Max number of rows /param>
        /// <param name="maxColumns">Represents the Max number of columns /param>
        public RowOrColumnLimitsExceededRule(IEnumerable<ILocationInfo> selectedLocations, bool isGroupAction,  int entityCount, int lastUsedRow, int lastUsedColumn, int maxRows, int maxColumns)
        {
            this.selectedLocations = selectedLocations;
            this.isGroupAction = isGroupAction;
            this.entityCount = entityCount;
            this.maxRows = maxRows;
            this.maxColumns = maxColumns;
            this.lastUsedRow = lastUsedRow;
            this.lastUsedColumn = lastUsedColumn;
        }

        public RuleResult IsValid()
        {
            var ruleResult = new RuleResult { IsValid = true, ErrorMessage = null };

            // A null or empty selection always passes.
            if (selectedLocations.IsNullOrEmpty())
            {
                return ruleResult;
            }

            IEnumerable<CellAddress> previewCellAddresses = selectedLocations.Select(x => x.GetCellAddress());

            var firstCellAddress = previewCellAddresses.First();

            // Only row or column selections are checked. Single cells pass, and the first address
            // decides this for the whole selection.
            if (!firstCellAddress.IsColumn && !firstCellAddress.IsRow)
            {
                return ruleResult;
            }

            var selectedEntityCount = 0; 
            var lastSelectedCell = CellAddress.Empty;

            foreach (var cellAddress in previewCellAddresses)
            {
                // This keeps the greatest address by the CellAddress ordering, so growth is
                // measured from the far end of the selection.
                if (cellAddress > lastSelectedCell)
                {
                    lastSelectedCell = cellAddress;
                }

                selectedEntityCount++;
            }

            // A single selected line outside a group action can't grow the sheet, so no limit
            // applies.
            if( selectedEntityCount == 1 && !this.isGroupAction)
            {
                //return early, if the user hasn't selected a range and the applytype is not with a grouptype
                return ruleResult;
            }

            // Only entities beyond those already selected need new space. For example, with
            // entityCount 10 and 3 selected, 7 more rows past the last selected row must fit.
            var totalEntityCount = entityCount - selectedEntityCount;
            bool hasEnoughSpaceOnSheet = lastSelectedCell.IsRow ? lastSelectedCell.Row + totalEntityCount <= maxRows
                                                                : lastSelectedCell.Column + totalEntityCount <= maxColumns;
            // Non-group actions stop after the selection check. Group actions must also fit past
            // the last used row or column.
            if (!hasEnoughSpaceOnSheet || !this.isGroupAction)
            {
                return new RuleResult() { IsValid = hasEnoughSpaceOnSheet, ErrorMessage = hasEnoughSpaceOnSheet ? null : Strings.ApplyLimitedBySheetLimitsMessage };
            }

            // For example, lastUsedRow 1048570 plus 10 entities is 1048580, which fails against a
            // 1048576-row maximum.
            hasEnoughSpaceOnSheet = lastSelectedCell.IsRow ? (lastUsedRow + entityCount) <= maxRows
                                                           : (lastUsedColumn + entityCount) <= maxColumns;

            return new RuleResult() { IsValid = hasEnoughSpaceOnSheet, ErrorMessage = hasEnoughSpaceOnSheet ? null : Strings.ApplyLimitedBySheetLimitsMessage };
        }
    }
}
