using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// Handler for <see cref="Change"/> to add splits.
    /// </summary>
    public class MergeAddSplitChangeTypeHandler : IMergeChangeTypeHandler
    {
        private readonly ModelSheetController modelSheetController;
        private readonly ISheet adaptiveSheet;
        private readonly bool viewByPlan;

        /// <summary>
        /// A split row map - used to map rows that have changed split names.
        /// </summary>
        private readonly IDictionary<string, string> splitRowMap;

        /// <summary>
        /// Use this overload when split renames must be tracked; the one-argument constructor
        /// leaves the map null and no renames are recorded.
        /// </summary>
        public MergeAddSplitChangeTypeHandler(
            ISheet adaptiveSheet,
            IDictionary<string, string> splitRowMap)
            : this(adaptiveSheet)
        {
            if (splitRowMap == null)
            {
                throw new ArgumentNullException(nameof(splitRowMap));
            }

            this.splitRowMap = splitRowMap;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MergeAddSplitChangeTypeHandler" /> class.
        /// </summary>    
        /// <param name="adaptiveSheet">Sheet object.</param>
        public MergeAddSplitChangeTypeHandler(ISheet adaptiveSheet)
        {
            if (adaptiveSheet == null)
            {
                throw new ArgumentNullException(nameof(adaptiveSheet));
            }

            this.adaptiveSheet = adaptiveSheet;
            // Read once at construction, so a later change of view mode is not seen by this
            // handler.
            viewByPlan = adaptiveSheet.ViewByMode == ViewMode.ViewByPlan;

            // Modeled sheets add and remove rows through the model controller; other sheets go
            // through the split controller.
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

            if (rowInfo == null)
            {
                throw new ArgumentNullException(nameof(rowInfo));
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

            // A new split has no row of its own yet, so validation looks up its parent: the plan
            // row when viewing by plan, else the account row.
            AccountTreeNode row = adaptiveSheet.AccountTree.lookupNodeByAid(viewByPlan ? rowInfo.Plan : rowInfo.AccountId);
            if (row == null)
            {
                mergeItem.Description = Strings.InvalidChangeDescriptionRowNoLongerExists;
                mergeItem.ConflictType = ChangeConflictType.InvalidChange;
                return new MergeItem[] { mergeItem };
            }

            mergeItem.Row = row;

            // Modeled sheets only ask whether a row can be added at all; split sheets ask whether
            // this parent row accepts a split.
            var canAddRow = modelSheetController != null ? modelSheetController.CanAddRow() : adaptiveSheet.SplitController.CanAddSplit(row);
            if (!canAddRow)
            {
                mergeItem.Description = Strings.InvalidChangeDescriptionLocationInvalid;
                mergeItem.ConflictType = ChangeConflictType.InvalidChange;
            }

            return new MergeItem[] { mergeItem };
        }

        /// <summary>
        /// Apply the add split <see cref="Change"/>.
        /// </summary>
        /// <param name="mergeItem">Represents a Add split <see cref="Change"/> that can be applied</param>
        public void ApplyChange(MergeItem mergeItem)
        {
            if (mergeItem == null)
            {
                throw new ArgumentNullException(nameof(mergeItem));
            }

            // Check the return, since in some cases the split name may not be honored
            AccountTreeNode modifiedNode = modelSheetController != null ? modelSheetController.AddRow(mergeItem.Row) : adaptiveSheet.SplitController.AddSplit(mergeItem.Row, mergeItem.RowInfo.AccountSplitName);
            // If the returned id differs from the offline id, for example because the name was not
            // kept, later changes still refer to the old id.
            if (modifiedNode != null && !mergeItem.RowId.Equals(modifiedNode.acctId, StringComparison.OrdinalIgnoreCase))
            {
                // Map old id to new id so those later changes can find the row; Add throws if the
                // same old id is mapped twice.
                splitRowMap?.Add(mergeItem.RowId, modifiedNode.acctId);
            }
        }
    }
}
