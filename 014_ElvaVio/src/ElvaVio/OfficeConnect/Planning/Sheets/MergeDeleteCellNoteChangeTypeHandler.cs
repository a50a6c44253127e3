/*
 * Validates and applies a merged change that removes the note from one grid cell. ValidateChange
 * looks up the change's row and column on the current sheet and returns exactly one MergeItem.
 * That item is flagged InvalidChange when the row or column no longer exists or the cell does not
 * allow note changes. ApplyChange works only on an item that passed: it deletes the note at the
 * resolved position, then hands the change to the sheet's AddChange.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// Handler for <see cref="Change"/> to Delete a cell note
    /// </summary>
    public class MergeDeleteCellNoteChangeTypeHandler : IMergeChangeTypeHandler
    {
        /// <summary>
        /// Used both to locate the target cell during validation and to delete the note and record
        /// the change when applying.
        /// </summary>
        private readonly ISheet adaptiveSheet;

        /// <summary>
        /// Initializes a new instance of the <see cref="MergeDeleteCellNoteChangeTypeHandler" /> class.
        /// </summary>    
        /// <param name="adaptiveSheet">Sheet object.</param>
        public MergeDeleteCellNoteChangeTypeHandler(ISheet adaptiveSheet)
        {
            if (adaptiveSheet == null)
            {
                throw new ArgumentNullException(nameof(adaptiveSheet));
            }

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

            // rowInfo is copied into the item without a null check. UseRowIndexForRowName is true
            // only for modeled sheets, where the row is shown by its Excel row number.
            MergeItem mergeItem = new MergeItem
            {
                RowId = rowId,
                RowInfo = rowInfo,
                Change = change,
                UseRowIndexForRowName = adaptiveSheet.PlanningSheetType == APSheetType.Modeled
            };

            // No early return on a missing row, so the column lookup below still fills Column when
            // it can.
            AccountTreeNode row = adaptiveSheet.AccountTree.lookupNodeByAid(rowId);
            if (row == null)
            {
                mergeItem.Description = Strings.InvalidChangeDescriptionRowNoLongerExists;
                mergeItem.ConflictType = ChangeConflictType.InvalidChange;
            }

            mergeItem.Row = row;
            // If both row and column are gone, only the row description is kept because the
            // else-if skips the column message.
            int colIndex = adaptiveSheet.GetExcelColumnIndex(change.ColumnId);
            if (colIndex != BaseSheet.InvalidColumnIndex)
            {
                mergeItem.Column = adaptiveSheet.GetGridCellHeader(colIndex);
            }
            else if (mergeItem.ConflictType != ChangeConflictType.InvalidChange)
            {
                mergeItem.Description = Strings.InvalidChangeDescriptionColumnNoLongerExists;
                mergeItem.ConflictType = ChangeConflictType.InvalidChange;
            }

            // Stops before building a CellAddress, which would dereference a null row or use an
            // invalid column index.
            if (mergeItem.ConflictType == ChangeConflictType.InvalidChange)
            {
                return new MergeItem[] { mergeItem };
            }

            // Reuses the same rule as adding a note, so deleting is allowed exactly where adding
            // is.
            if (!CellNoteValidationHelper.CanModifyNote(adaptiveSheet, new CellAddress(row.xlRow, colIndex)))
            {
                mergeItem.Description = Strings.InvalidChangeDescriptionLocationInvalid;
                mergeItem.ConflictType = ChangeConflictType.InvalidChange;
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
            
            // Assumes a validated item with Row and Column set. The column is resolved again by
            // the header id at the moment of applying.
            adaptiveSheet.DeleteNote(new CellAddress(mergeItem.Row.xlRow, adaptiveSheet.GetExcelColumnIndex(new ColumnId(mergeItem.Column.id))));
            // AddChange runs only if DeleteNote returned without throwing.
            adaptiveSheet.AddChange(mergeItem.RowId, mergeItem.RowInfo, mergeItem.Change);
        }
    }
}
