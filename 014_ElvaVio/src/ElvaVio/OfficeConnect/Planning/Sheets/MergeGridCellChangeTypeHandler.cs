/*
 * Validates and applies a merged change to the value of one grid cell. ValidateChange finds the
 * row and column, works out the value that would be written, and reads the cell's current
 * formatted value. It then classifies the item as invalid, conflicting, or left with its initial
 * type. ApplyChange writes the new value into the planning cell, passes the cell to the sheet
 * change controller, and records the change. Formula changes skip the cell write and are only
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// Handler for <see cref="Change"/> to modify a grid cell.
    /// </summary>
    public class MergeGridCellChangeTypeHandler : IMergeChangeTypeHandler
    {
        /// <summary>
        /// Taken from the sheet at construction time; ApplyChange passes each written cell to it.
        /// </summary>
        private readonly SheetChangeController worksheetChangeController;
        private readonly ISheet adaptiveSheet;

        /// <summary>
        /// Initializes a new instance of the <see cref="MergeGridCellChangeTypeHandler" /> class.
        /// </summary>
        /// <param name="adaptiveSheet">Sheet object.</param>
        public MergeGridCellChangeTypeHandler(ISheet adaptiveSheet)
        {
            if (adaptiveSheet == null)
            {
                throw new ArgumentNullException(nameof(adaptiveSheet));
            }

            worksheetChangeController = adaptiveSheet.SheetChangeController;
            this.adaptiveSheet = adaptiveSheet;
        }

        /// <summary>
        /// Validate if <see cref="Change"/> can be applied.
        /// </summary>
        /// <param name="rowId">Row Id of the <see cref="Change"/></param>
        /// <param name="rowInfo">Row Info of <see cref="Change"/></param>
        /// <param name="change">Change to be applied</param>
        /// <returns>List of <see cref="MergeItem"/></returns>
        public IEnumerable<MergeItem> ValidateChange(string rowId, RowInfo rowInfo, Change change)
        {
            if (string.IsNullOrEmpty(rowId))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(rowId));
            }

            if (change == null)
            {
                throw new ArgumentNullException(nameof(change));
            }

            MergeItem mergeItem = new MergeItem
            {
                RowId = rowId,
                RowInfo = rowInfo,
                Change = change,
                UseRowIndexForRowName = adaptiveSheet.PlanningSheetType == APSheetType.Modeled
            };

            AccountTreeNode row = adaptiveSheet.AccountTree.lookupNodeByAid(rowId);
            if (row == null)
            {
                mergeItem.Description = Strings.InvalidChangeDescriptionRowNoLongerExists;
                mergeItem.ConflictType = ChangeConflictType.InvalidChange;
            }

            mergeItem.Row = row;
            // Formula changes show placeholder text instead of the formula. For plan-by-delta rows
            // this value may be replaced below.
            mergeItem.NewValue = change.IsFormula ? Strings.FormulaCellChangeText : change.value;

            int colIndex = adaptiveSheet.GetExcelColumnIndex(change.ColumnId);
            if (colIndex != BaseSheet.InvalidColumnIndex)
            {
                // The header here is fetched by column id, while the note handlers fetch it by
                // index.
                mergeItem.Column = adaptiveSheet.GetGridCellHeader(change.ColumnId);
            }
            else if (mergeItem.ConflictType != ChangeConflictType.InvalidChange)
            {
                mergeItem.Description = Strings.InvalidChangeDescriptionColumnNoLongerExists;
                mergeItem.ConflictType = ChangeConflictType.InvalidChange;
            }

            // No need to check further as one of the above conditions is False
            if (mergeItem.ConflictType == ChangeConflictType.InvalidChange) 
            {
                return new MergeItem[] { mergeItem };
            }

            // Built only after the invalid-change return above, since row is null when the row no
            // longer exists.
            CellAddress cellAddress = new CellAddress(row.xlRow, colIndex);
            SheetBeans.GridCell currentCell;

            // Plan By Delta
            if (adaptiveSheet.SheetModel.IsPlanByDelta(row.acctId))
            {
                // On plan-by-delta rows the new value is the entered amount plus the number in the
                // cell one column to the left. For example, a change value of 25 and a left cell
                // of 100 give NewValue 125, formatted in the current culture. If the left cell
                // holds no double, NewValue stays the raw value.
                PlanningCell planningCell = adaptiveSheet.GetPlanningCell(new CellAddress(cellAddress.Row, cellAddress.Column - 1));
                if (planningCell.doubleVal)
                {
                    var newDeltaValue = ParsingHelper.Parse<double>(change.value) + planningCell.DoubleValue;
                    mergeItem.NewValue = newDeltaValue.ToString(CultureInfo.CurrentCulture);
                }
            }

            currentCell = adaptiveSheet.GetGridCell(rowId, change.ColumnId);
            // CurrentValue is the sheet's formatted value for the cell, so it can be compared with
            // the change's OriginalValue below.
            mergeItem.CurrentValue = MergeUtilities.GetFormattedGridCellValue(currentCell, row);
            mergeItem.Column = adaptiveSheet.GetGridCellHeader(change.ColumnId);

            // A row-level display type wins. Invalid means the row has none, so the column's data
            // type is used instead.
            mergeItem.DisplayAsType = row.DisplayAsType != DisplayAsType.Invalid ? row.DisplayAsType : mergeItem.Column.DataType;

            // A locked cell makes the change invalid even when the original and current values
            // agree.
            if (adaptiveSheet.IsCellReadOnly(rowId, change.ColumnId))
            {
                // Current cell is locked.
                mergeItem.Description = Strings.InvalidChangeDescriptionLocationInvalid;
                mergeItem.ConflictType = ChangeConflictType.InvalidChange;
            }
            else if (change.IsFormula || !string.Equals(change.OriginalValue, mergeItem.CurrentValue, StringComparison.OrdinalIgnoreCase))
            {
                // Formulas always count as conflicts, and so does any value whose original differs
                // from the current one ignoring case, such as an original of 10 against a current
                // 12. When the values match and the cell is writable, ConflictType keeps its
                // initial value.
                mergeItem.ConflictType = ChangeConflictType.Conflict;
            }

            return new MergeItem[] { mergeItem };
        }

        /// <summary>
        /// Apply the change.
        /// </summary>
        /// <param name="mergeItem">Represents a <see cref="Change"/> that can be applied</param>
        public void ApplyChange(MergeItem mergeItem)
        {
            if (mergeItem == null)
            {
                throw new ArgumentNullException(nameof(mergeItem));
            }

            // The change later passed to AddChange carries the sheet value seen at validation as
            // its original value, not the value it arrived with.
            mergeItem.Change.OriginalValue = mergeItem.CurrentValue;
            if (!mergeItem.Change.IsFormula)
            {
                // we've already validated the row and column are available
                CellAddress cellAddress = new CellAddress(mergeItem.Row.xlRow, adaptiveSheet.GetExcelColumnIndex(new ColumnId(mergeItem.Column.id)));
                // Row and Column come from a validated item, and the column index is resolved
                // again from the header id.
                PlanningCell cell = adaptiveSheet.GetPlanningCell(cellAddress);
                // NewValue is the value computed during validation, already summed for
                // plan-by-delta rows.
                cell.Value = mergeItem.NewValue;

                // Notice that mergeChanges explicitly (the user intervened), don't undo anything.
                worksheetChangeController.HandleCellChange(cell, false);
            }

            // Runs for formula and value changes alike, after any cell write above.
            adaptiveSheet.AddChange(mergeItem.RowId, mergeItem.RowInfo, mergeItem.Change);
        }
    }
}
