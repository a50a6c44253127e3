using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// Handler for <see cref="Change"/> to delete splits.
    /// </summary>
    public class MergeDeleteSplitChangeTypeHandler : IMergeChangeTypeHandler
    {
        private readonly ModelSheetController modelSheetController;
        private readonly ISheet adaptiveSheet;

        /// <summary>
        /// Initializes a new instance of the <see cref="MergeDeleteSplitChangeTypeHandler" /> class.
        /// </summary>    
        /// <param name="adaptiveSheet">Sheet object.</param>
        public MergeDeleteSplitChangeTypeHandler(ISheet adaptiveSheet)
        {
            if (adaptiveSheet == null)
            {
                throw new ArgumentNullException(nameof(adaptiveSheet));
            }

            this.adaptiveSheet = adaptiveSheet;
            if (adaptiveSheet.PlanningSheetType == APSheetType.Modeled)
            {
                modelSheetController = adaptiveSheet.CreateModelSheetController();
            }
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

            // Here the row id names the split row itself, not its parent as when a split is added.
            AccountTreeNode row = adaptiveSheet.AccountTree.lookupNodeByAid(rowId);
            if (row == null)
            {
                mergeItem.Description = Strings.InvalidChangeDescriptionRowNoLongerExists;
                mergeItem.ConflictType = ChangeConflictType.InvalidChange;
                return new MergeItem[] { mergeItem };
            }

            mergeItem.Row = row;

            // Split sheets use the edit check, so a split that cannot be edited cannot be deleted
            // either.
            var canDeleteRow = modelSheetController != null ? modelSheetController.CanDeleteRow(row) : adaptiveSheet.SplitController.CanEditSplit(row);
            if (!canDeleteRow)
            {
                mergeItem.Description = Strings.InvalidChangeDescriptionLocationInvalid;
                mergeItem.ConflictType = ChangeConflictType.InvalidChange;
            }

            return new MergeItem[] { mergeItem };
        }

        /// <summary>
        /// Apply the delete split <see cref="Change"/>.
        /// </summary>
        /// <param name="mergeItem">Represents a delete split <see cref="Change"/> that can be applied</param>
        public void ApplyChange(MergeItem mergeItem)
        {
            if (mergeItem == null)
            {
                throw new ArgumentNullException(nameof(mergeItem));
            }

            // Deletion is not recorded with AddChange here, unlike the cell and note handlers.
            if (modelSheetController != null)
            {
                modelSheetController.DeleteRow(mergeItem.Row);
                return;
            }

            adaptiveSheet.SplitController.DeleteSplit(mergeItem.Row);
        }
    }
}
