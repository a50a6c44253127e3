/*
 * Validates and applies modeled-cell changes: each driver or dimension entry in a Change becomes
 * one MergeItem, and SheetMerger later hands every item that is not invalid and not marked to use
 * the server value back to ApplyChange. ValidateChange resolves the row and column, skips
 * attribute columns and reads the sheet's current value. It then lets UpdateNewValue translate the
 * incoming value and classifies the item as invalid or conflicting. For dimension columns the id
 * "0" counts as no value. ApplyChange writes NewValue into the cell and passes NewValueId to the
 * change controller captured in the constructor.
 */
namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;
    using System.Collections.Generic;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
    using ElvaVio.Planning.Client.ExcelPlanning;
    using SheetBeans;
    using SBGridCell = SheetBeans.GridCell;
    using SBHeader = SheetBeans.Header;

    /// <summary>
    /// Encapsulates the algorithm and logic to validate and apply a change based on an adaptive planning sheet.
    /// </summary>
    public class MergeModeledCellChangeTypeHandler : IMergeChangeTypeHandler
    {
        /// <summary>
        /// The worksheet change controller.
        /// </summary>
        private readonly SheetChangeController worksheetChangeController;

        /// <summary>
        /// The adaptive sheet.
        /// </summary>
        private readonly ISheet adaptiveSheet;

        /// <summary>
        /// Dimension none id.
        /// </summary>
        private const string DimensionNoneId = "0";

        /// <summary>
        /// Initializes a new instance of the <see cref="MergeModeledCellChangeTypeHandler"/> class.
        /// </summary>
        /// <param name="adaptiveSheet">A sheet.</param>
        public MergeModeledCellChangeTypeHandler(ISheet adaptiveSheet)
        {
            if (adaptiveSheet == null)
            {
                throw new ArgumentNullException(nameof(adaptiveSheet));
            }

            // The controller is read once here and reused by every later ApplyChange call on this
            // handler.
            this.worksheetChangeController = adaptiveSheet.SheetChangeController;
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
            bool HasOriginalValue(CellChangeValue cell, SBHeader.ColType columnType)
            {
                if (columnType == SBHeader.ColType.dimension)
                {
                    // && binds tighter than ||, so this reads (OriginalId set and not "0") or
                    // (Original set and not "0"); either field alone is enough to count as an
                    // original value.
                    return !string.IsNullOrEmpty(cell.OriginalId) && !cell.OriginalId.Equals(DimensionNoneId, StringComparison.Ordinal)
                        || !string.IsNullOrEmpty(cell.Original) && !cell.Original.Equals(DimensionNoneId, StringComparison.Ordinal);
                }

                return !string.IsNullOrEmpty(cell.OriginalId) || !string.IsNullOrEmpty(cell.Original);
            }

            bool HasCurrentValue(MergeItem item)
            {
                if (item.Column.type == SBHeader.ColType.dimension)
                {
                    // Only the id is checked here, and an id of "0" means the dimension cell is
                    // currently empty.
                    return !string.IsNullOrEmpty(item.CurrentValueId) && !item.CurrentValueId.Equals(DimensionNoneId, StringComparison.Ordinal);
                }

                return !string.IsNullOrEmpty(item.CurrentValueId);
            }

            if (string.IsNullOrEmpty(rowId))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(rowId));
            }

            if (change == null)
            {
                throw new ArgumentNullException(nameof(change));
            }

            // The row may be null; the loop still builds one invalid item per entry so each lost
            // change is reported.
            var row = this.adaptiveSheet.AccountTree.lookupNodeByAid(rowId);

            var mergeItems = new List<MergeItem>();
            foreach (var cellChange in change.DriversAndDimensions)
            {
                var mergeItem = new MergeItem
                {
                    RowId = rowId,
                    RowInfo = rowInfo,
                    Change = change,
                    Row = row,
                    UseRowIndexForRowName = this.adaptiveSheet.PlanningSheetType == APSheetType.Modeled,
                };

                // Setting the row error first means the column check below leaves the description
                // alone, so a missing row wins over a missing column.
                if (row == null)
                {
                    mergeItem.Description = Strings.InvalidChangeDescriptionRowNoLongerExists;
                    mergeItem.ConflictType = ChangeConflictType.InvalidChange;
                }

                var columnId = new ColumnId(cellChange.Key);
                int index = this.adaptiveSheet.GetExcelColumnIndex(columnId);
                if (index != BaseSheet.InvalidColumnIndex)
                {
                    mergeItem.Column = this.adaptiveSheet.GetGridCellHeader(columnId);
                }
                else
                {
                    if (mergeItem.ConflictType != ChangeConflictType.InvalidChange)
                    {
                        mergeItem.Description = Strings.InvalidChangeDescriptionColumnNoLongerExists;
                        mergeItem.ConflictType = ChangeConflictType.InvalidChange;
                    }
                }

                // The header is fetched again whether or not the column was found, so Column may
                // be null for the attribute check. Attribute columns yield no merge item at
                // all, even when invalid.
                mergeItem.Column = this.adaptiveSheet.GetGridCellHeader(columnId);
                if (mergeItem.Column != null && mergeItem.Column.IsAttribute)
                {
                    continue;
                }

                // Invalid items leave here before anything reads Row or the column type, which may
                // be null at this point.
                if (mergeItem.ConflictType == ChangeConflictType.InvalidChange)
                {
                    mergeItems.Add(mergeItem);
                    continue;
                }

                var gridCell = this.adaptiveSheet.GetGridCell(rowId, columnId);
                // GetFormattedGridCellValue returns an empty string for a missing cell and turns
                // percentages into fractions, e.g. "25%" becomes 0.25 formatted in the current
                // culture, so it matches the form of the change's values.
                mergeItem.CurrentValue = MergeUtilities.GetFormattedGridCellValue(gridCell, row);
                // Without a ValueId the formatted value doubles as the id, so the id comparison
                // below still has something to compare.
                mergeItem.CurrentValueId = string.IsNullOrEmpty(gridCell?.ValueId) ? mergeItem.CurrentValue : gridCell.ValueId;
                mergeItem.DisplayAsType = row.DisplayAsType;
                // Besides filling NewValue and NewValueId, this may mark the item invalid, which
                // is why the conflict type is checked again right after.
                string originalId = UpdateNewValue(cellChange, mergeItem);

                if (mergeItem.ConflictType == ChangeConflictType.InvalidChange)
                {
                    mergeItems.Add(mergeItem);
                    continue;
                }

                // A read-only cell is invalid no matter what values it holds, so this test comes
                // before any conflict comparison.
                if (this.adaptiveSheet.IsCellReadOnly(rowId, columnId))
                {
                    // Fall back to simply check if the account is read only.
                    mergeItem.Description = Strings.InvalidChangeDescriptionLocationInvalid;
                    mergeItem.ConflictType = ChangeConflictType.InvalidChange;
                }
                else if (HasOriginalValue(cellChange.Value, mergeItem.Column.type))
                {
                    // Modeled sheet value cell saves OriginalId for dimension.
                    if (!string.IsNullOrEmpty(originalId))
                    {
                        // The id the client started from differs from the id now in the sheet, so
                        // someone else changed the cell in between.
                        if (!string.Equals(originalId, mergeItem.CurrentValueId, StringComparison.Ordinal))
                        {
                            mergeItem.ConflictType = ChangeConflictType.Conflict;
                        }
                    }
                    else if (!string.IsNullOrEmpty(cellChange.Value.Original) && !string.Equals(cellChange.Value.Original, mergeItem.CurrentValue, StringComparison.Ordinal))
                    {
                        // With no original id, the original display text is compared with the
                        // formatted current value instead.
                        mergeItem.ConflictType = ChangeConflictType.Conflict;
                    }
                }
                else if (HasCurrentValue(mergeItem))
                {
                    // The client started from an empty cell but the sheet now holds a value, so
                    // this is a conflict too. If both sides are empty, the item keeps the conflict
                    // type it was created with.
                    mergeItem.ConflictType = ChangeConflictType.Conflict;
                }

                mergeItems.Add(mergeItem);
            }

            return mergeItems;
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

            // Row and Column are set only on items that passed validation;
            // SheetMerger.ApplyChanges skips invalid items, so both are non-null here.
            var cellAddress = new CellAddress(mergeItem.Row.xlRow, this.adaptiveSheet.GetExcelColumnIndex(new ColumnId(mergeItem.Column.id)));
            PlanningCell cell = this.adaptiveSheet.GetPlanningCell(cellAddress);
            // The cell gets the display value, such as a dimension code or plan name, while the id
            // goes to HandleCellChange; for plain columns NewValueId is never set by
            // UpdateNewValue.
            cell.Value = mergeItem.NewValue;
            this.worksheetChangeController.HandleCellChange(cell, mergeItem.NewValueId, true);
        }

        /// <summary>
        /// Updates  merge item new value.
        /// </summary>
        /// <param name="cellChange">Cell Change.</param>
        /// <param name="mergeItem">Merge Item.</param>
        /// <returns>Returns the original value id of the change.</returns>
        private string UpdateNewValue(KeyValuePair<string, CellChangeValue> cellChange, MergeItem mergeItem)
        {
            string originalValue = cellChange.Value.Original;
            var originalId = cellChange.Value.OriginalId;
            // The returned original id is used by ValidateChange only when the item stays valid;
            // the early returns below hand it back unchanged.
            if (mergeItem.Column.type == SBHeader.ColType.dimension)
            {
                var dimension = this.adaptiveSheet.getAPDimensionFromColIdString(mergeItem.Column.id);
                if (dimension == null)
                {
                    mergeItem.Description = Strings.InvalidChangeDescriptionColumnNoLongerExists;
                    mergeItem.ConflictType = ChangeConflictType.InvalidChange;
                    return originalId;
                }

                // The new dimension value arrives as an id string and is parsed to an int to look
                // it up in the dimension's values.
                var dimensionValueId = ParsingHelper.Parse<int>(cellChange.Value.New);
                var dimensionValue = dimension.Values.GetDimensionValueById(dimensionValueId);
                if (dimensionValue == null)
                {
                    mergeItem.Description = Strings.InvalidChangeDescriptionDimensionValueNoLongerExists;
                    mergeItem.ConflictType = ChangeConflictType.InvalidChange;
                    return originalId;
                }

                // The code is what the cell shows, while the raw id string is what is passed on
                // when the change is applied.
                mergeItem.NewValue = dimensionValue.Code;
                mergeItem.NewValueId = cellChange.Value.New;
                // When only the original text was saved, it stands in for the id so ValidateChange
                // compares it against CurrentValueId.
                if (string.IsNullOrEmpty(originalId))
                {
                    originalId = originalValue;
                }
            }
            else if (mergeItem.Column.type == SBHeader.ColType.plan)
            {
                // The incoming value is resolved to a plan name; a blank result means it can no
                // longer be assigned.
                var planSplitName = this.adaptiveSheet.GetAssignablePlanName(cellChange.Value.New);
                if (string.IsNullOrWhiteSpace(planSplitName))
                {
                    mergeItem.Description = Strings.InvalidChangeDescriptionLevelNoLongerExists;
                    mergeItem.ConflictType = ChangeConflictType.InvalidChange;
                    return originalId;
                }

                mergeItem.NewValue = planSplitName;
                mergeItem.NewValueId = cellChange.Value.New;
            }
            else
            {
                // Plain values are written as received, and NewValueId keeps whatever it already
                // held.
                mergeItem.NewValue = cellChange.Value.New;
            }

            return originalId;
        }
    }
}
