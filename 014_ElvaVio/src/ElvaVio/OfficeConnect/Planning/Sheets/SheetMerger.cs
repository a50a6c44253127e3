namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
    using SheetBeans;

    /// <summary>
    /// Encapsulates the algorithm and logic to merge client and server data based on an adaptive planning sheet.
    /// </summary>
    public class SheetMerger
    {
        /// <summary>
        /// The change type handler dictionary.
        /// </summary>
        private readonly Dictionary<Change.ChangeType, IMergeChangeTypeHandler> structuralChangeHandlers = new Dictionary<Change.ChangeType, IMergeChangeTypeHandler>();

        /// <summary>
        /// The change type handler dictionary.
        /// </summary>
        private readonly Dictionary<Change.ChangeType, IMergeChangeTypeHandler> nonstructuralChangeHandlers = new Dictionary<Change.ChangeType, IMergeChangeTypeHandler>();

        /// <summary>
        /// The sheet.
        /// </summary>
        private readonly ISheet sheet;

        /// <summary>
        /// The merge conflict handler.
        /// </summary>
        private readonly IChangeConflictHandler changeConflictHandler;

        /// <summary>
        /// Splitted row map.
        /// </summary>
        private readonly Dictionary<string, string> splitRowMap = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetMerger"/> class.
        /// </summary>
        /// <param name="sheet">A sheet.</param>
        /// <param name="changeConflictHandler">A change conflict handler.</param>
        public SheetMerger(ISheet sheet, IChangeConflictHandler changeConflictHandler)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            this.sheet = sheet;
            // The conflict handler may be null; conflicts then stay unresolved and only invalid
            // items are skipped.
            this.changeConflictHandler = changeConflictHandler;

            // structuralChangeHandlers
            this.structuralChangeHandlers.Add(Change.ChangeType.addSplit, new MergeAddSplitChangeTypeHandler(sheet, this.splitRowMap));
            this.structuralChangeHandlers.Add(Change.ChangeType.deleteSplit, new MergeDeleteSplitChangeTypeHandler(sheet));
            this.structuralChangeHandlers.Add(Change.ChangeType.splitRow, new MergeSplitRowChangeTypeHandler(sheet, this.splitRowMap));

            // nonstructuralChangeHandlers
            this.nonstructuralChangeHandlers.Add(Change.ChangeType.gridCell, new MergeGridCellChangeTypeHandler(sheet));
            this.nonstructuralChangeHandlers.Add(Change.ChangeType.modeledCell, new MergeModeledCellChangeTypeHandler(sheet));
            this.nonstructuralChangeHandlers.Add(Change.ChangeType.renameSplit, new MergeRenameSplitChangeTypeHandler(sheet));
            this.nonstructuralChangeHandlers.Add(Change.ChangeType.addCellNote, new MergeAddCellNoteChangeTypeHandler(sheet));
            this.nonstructuralChangeHandlers.Add(Change.ChangeType.deleteCellNote, new MergeDeleteCellNoteChangeTypeHandler(sheet));
        }

        /// <summary>
        /// Encapsulates the algorithm and logic to validate and apply change to an adaptive planning sheet.
        /// </summary>
        public void ProcessChanges()
        {
            if (!this.sheet.ChangeList.HasChanges)
            {
                return;
            }

            // The changes are copied before the list is cleared, since applying them records new
            // changes in the same list.
            var rowsChanges = this.sheet.ChangeList.Rows.ToList();
            this.sheet.ChangeList.Clear();
            // Structural changes are validated before the batch, against the unaltered server
            // structure.
            List<MergeItem> structureMergeItems = this.ValidateChanges(rowsChanges, this.structuralChangeHandlers);
            this.sheet.BatchChange(
                  () =>
                   {
                       ApplyChanges(structureMergeItems, this.structuralChangeHandlers);

                       // non-structure changes
                       List<MergeItem> nonstructChangeMergeItems = this.ValidateChanges(rowsChanges, this.nonstructuralChangeHandlers);
                       var nonstructChangeConflicts = nonstructChangeMergeItems.Where(c => c.ConflictType == ChangeConflictType.Conflict);
                       // Invalid items from both passes are reported together; structural
                       // conflicts are never offered for resolution.
                       var invalidConflicts = nonstructChangeMergeItems.Concat(structureMergeItems).Where(c => c.ConflictType == ChangeConflictType.InvalidChange);

                       // The handler may set UseServerValue on items, which ApplyChanges then
                       // skips.
                       this.changeConflictHandler?.ResolveConflicts(nonstructChangeConflicts, invalidConflicts);

                       ApplyChanges(nonstructChangeMergeItems, this.nonstructuralChangeHandlers);
                   });
        }

        /// <summary>
        /// Validates changes based on change types.
        /// </summary>
        /// <param name="rowsChanges">Rows Changes.</param>
        /// <param name="changeHandler">Change handler.</param>
        /// <returns>Merge items.</returns>
        private List<MergeItem> ValidateChanges(IEnumerable<KeyValuePair<string, RowChanges>> rowsChanges, Dictionary<Change.ChangeType, IMergeChangeTypeHandler> changeHandler)
        {
            var mergeItems = new List<MergeItem>();

            foreach (KeyValuePair<string, RowChanges> item in rowsChanges)
            {
                string updatedRowId = item.Key;
                foreach (var change in item.Value.Changes)
                {
                    if (!changeHandler.TryGetValue(change.type, out IMergeChangeTypeHandler typeHandler))
                    {
                        continue;
                    }

                    // Use the updated split row id since split only happen once (we have validation to ensure it) if it happens.
                    if (item.Value.RowInfo.IsSplit && this.splitRowMap.TryGetValue(updatedRowId, out string splitRowId))
                    {
                        updatedRowId = splitRowId;
                        item.Value.RowInfo.AccountSplitId = splitRowId;
                    }

                    // Each handler returns an enumerable, possibly with several items (one per
                    // cell for modeled changes).
                    var mergeItem = typeHandler.ValidateChange(updatedRowId, item.Value.RowInfo, change);
                    if (mergeItem != null)
                    {
                        mergeItems.AddRange(mergeItem);
                    }
                }
            }

            return mergeItems;
        }

        /// <summary>
        /// Applies changes by change type.
        /// </summary>
        /// <param name="mergeItems">Merge items.</param>
        /// <param name="changeHandler">Change handler.</param>
        private static void ApplyChanges(IEnumerable<MergeItem> mergeItems, IDictionary<Change.ChangeType, IMergeChangeTypeHandler> changeHandler)
        {
            // Conflicts are still applied unless resolved to the server value; only invalid items
            // are always dropped.
            var applicableItems = mergeItems.Where(mergeItem => mergeItem.ConflictType != ChangeConflictType.InvalidChange && !mergeItem.UseServerValue);
            foreach (var item in applicableItems)
            {
                // The indexer throws if a change type has no handler, but items only come from
                // handlers in the same dictionary.
                changeHandler[item.Change.type]?.ApplyChange(item);
            }
        }
    }
}
