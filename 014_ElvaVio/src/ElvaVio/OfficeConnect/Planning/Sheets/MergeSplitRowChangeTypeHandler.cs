namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;
    using System.Collections.Generic;
    using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;

    /// <summary>
    /// Encapsulates the algorithm and logic to validate and apply a change based on an adaptive planning sheet.
    /// </summary>
    public class MergeSplitRowChangeTypeHandler : IMergeChangeTypeHandler
    {
        /// <summary>
        /// The model sheet controller.
        /// </summary>
        private readonly ModelSheetController modelSheetController;

        /// <summary>
        /// The adaptive sheet.
        /// </summary>
        private readonly ISheet adaptiveSheet;

        /// <summary>
        /// Split row map.
        /// </summary>
        private readonly IDictionary<string, string> splitRowMap;

        /// <summary>
        /// Initializes a new instance of the <see cref="MergeSplitRowChangeTypeHandler" /> class.
        /// </summary>
        /// <param name="adaptiveSheet">An adaptive sheet.</param>
        /// <param name="splitRowMap">The split row map.</param>
        public MergeSplitRowChangeTypeHandler(ISheet adaptiveSheet, IDictionary<string, string> splitRowMap)
            : this(adaptiveSheet)
        {
            if (splitRowMap == null)
            {
                throw new ArgumentNullException(nameof(splitRowMap));
            }

            this.splitRowMap = splitRowMap;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MergeSplitRowChangeTypeHandler"/> class.
        /// </summary>
        /// <param name="adaptiveSheet">An adaptive sheet.</param>
        public MergeSplitRowChangeTypeHandler(ISheet adaptiveSheet)
        {
            if (adaptiveSheet == null)
            {
                throw new ArgumentNullException(nameof(adaptiveSheet));
            }

            this.adaptiveSheet = adaptiveSheet;
            this.modelSheetController = adaptiveSheet.CreateModelSheetController();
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
                UseRowIndexForRowName = this.adaptiveSheet.PlanningSheetType == APSheetType.Modeled,
            };

            // A split is applied to its parent row, so the parent id is looked up rather than
            // rowId.
            var row = this.adaptiveSheet.AccountTree.lookupNodeByAid(rowInfo.ParentAccountSplitId);
            if (row == null)
            {
                mergeItem.Description = Strings.InvalidChangeDescriptionRowNoLongerExists;
                mergeItem.ConflictType = ChangeConflictType.InvalidChange;
                return new[] { mergeItem };
            }

            mergeItem.Row = row;
            // The parent must still allow splitting on the current server structure, otherwise the
            // item is invalid.
            if (!this.modelSheetController.CanSplitRow(row))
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

            var splitRow = this.modelSheetController.SplitRow(mergeItem.Row);
            // Only a new id is mapped; if the split keeps the client id there is nothing to
            // redirect. The map is compared without regard to case.
            if (splitRow != null && !mergeItem.RowId.Equals(splitRow.acctId, StringComparison.OrdinalIgnoreCase))
            {
                // Add throws on a duplicate key, so a client row id must be split at most once per
                // merge.
                this.splitRowMap?.Add(mergeItem.RowId, splitRow.acctId);
            }
        }
    }
}
