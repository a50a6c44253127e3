namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;
    using System.Collections.Generic;
    using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;

    /// <summary>
    /// Encapsulates the algorithm and logic to validate and apply a change based on an adaptive planning sheet.
    /// </summary>
    public class MergeRenameSplitChangeTypeHandler : IMergeChangeTypeHandler
    {
        /// <summary>
        /// The adaptive sheet.
        /// </summary>
        private readonly ISheet adaptiveSheet;

        /// <summary>
        /// Initializes a new instance of the <see cref="MergeRenameSplitChangeTypeHandler"/> class.
        /// </summary>
        /// <param name="adaptiveSheet">A sheet.</param>
        public MergeRenameSplitChangeTypeHandler(ISheet adaptiveSheet)
        {
            if (adaptiveSheet == null)
            {
                throw new ArgumentNullException(nameof(adaptiveSheet));
            }

            this.adaptiveSheet = adaptiveSheet;
        }

        /// <summary>
        /// Validates the change based on properties set in the sheet.
        /// </summary>
        /// <param name="rowId">Row id.</param>
        /// <param name="rowInfo">Row info.</param>
        /// <param name="change">Change.</param>
        /// <returns>Merge item list.</returns>
        public IEnumerable<MergeItem> ValidateChange(string rowId, RowInfo rowInfo, Change change)
        {
            if (string.IsNullOrEmpty(rowId))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(rowId));
            }

            if (rowInfo == null)
            {
                throw new ArgumentNullException(nameof(rowInfo));
            }

            if (change == null)
            {
                throw new ArgumentNullException(nameof(change));
            }

            var mergeItem = new MergeItem
            {
                RowId = rowId,
                RowInfo = rowInfo,
                Change = change,
            };

            // A rename targets the split row itself, so it is looked up by AccountSplitId, which
            // SheetMerger may have replaced with the id from a split made in this merge.
            var row = this.adaptiveSheet.AccountTree.lookupNodeByAid(rowInfo.AccountSplitId);
            if (row == null)
            {
                mergeItem.Description = Strings.InvalidChangeDescriptionRowNoLongerExists;
                mergeItem.ConflictType = ChangeConflictType.InvalidChange;
                return new[] { mergeItem };
            }

            mergeItem.Row = row;
            // The row exists but can no longer be renamed; the item is still returned so the
            // handler can report it.
            if (!this.adaptiveSheet.SplitController.CanEditSplit(row))
            {
                mergeItem.Description = Strings.InvalidChangeDescriptionLocationInvalid;
                mergeItem.ConflictType = ChangeConflictType.InvalidChange;
            }

            return new[] { mergeItem };
        }

        /// <summary>
        /// Apply change based on properties set in the Merge Item.
        /// </summary>
        /// <param name="mergeItem">Merge item.</param>
        public void ApplyChange(MergeItem mergeItem)
        {
            if (mergeItem == null)
            {
                throw new ArgumentNullException(nameof(mergeItem));
            }

            // The name comes from the row info, not the change, so the latest client name is
            // applied.
            this.adaptiveSheet.SplitController.RenameSplit(mergeItem.Row, mergeItem.RowInfo.AccountSplitName, true);
        }
    }
}
