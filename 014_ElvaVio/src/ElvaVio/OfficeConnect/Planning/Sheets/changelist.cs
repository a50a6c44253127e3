namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Globalization;
    using Newtonsoft.Json;

    /// <summary>
    /// The saved form of the sheet's pending edits, keyed by row id. ChangeCount is stored with the
    /// rows, so every method that changes rows must also adjust it.
    /// </summary>
    public class ChangeList
    {
        /// <summary>
        /// Version tells saved lists apart; older lists are stored under the V2 and V1 keys.
        /// </summary>
        public const string ChangeListKey = "CHANGELIST_KEY_V3";
        public const string ChangeListKeyVersion2 = "CHANGELIST_KEY_V2";

        [JsonProperty]
        private Dictionary<string, RowChanges> rows = new Dictionary<string, RowChanges>();
        [JsonIgnore]
        public IEnumerable<KeyValuePair<string, RowChanges>> Rows => rows;

        [JsonProperty(PropertyName = "_changeCount")]
        public int ChangeCount { get; private set; }
        [JsonIgnore]
        // Assume that it is a version 3 key.
        public string Version { get; set; } = ChangeListKey;

        public ChangeList()
        {
        }

        public ChangeList(string version)
        {
            Version = version;
        }

        /// <summary>
        /// Clears all the changes in the change list.
        /// </summary>
        public void Clear()
        {
            this.rows.Clear();
            this.ChangeCount = 0;
        }

        public Change findModeledCellChange(string rowId)
        {
            Change result = null;
            RowChanges rowChanges;
            if (rows.TryGetValue(rowId, out rowChanges))
            {
                result = rowChanges.Changes.FirstOrDefault(c => c.type == Change.ChangeType.modeledCell);
            }

            return result;
        }

        /// <summary>
        /// Checks whether there are any changes present.
        /// </summary>
        /// <returns>True if there are one or more changes, false otherwise.</returns>
        public bool HasChanges => rows.Count > 0;

        /// <summary>
        /// Checks whether a row has changes.
        /// </summary>
        /// <param name="rowId">
        /// The ID of the row.
        /// </param>
        /// <returns>True if the row has any changes, otherwise false.</returns>
        public bool RowHasChanges(string rowId)
        {
            if (string.IsNullOrEmpty(rowId))
            {
                throw new ArgumentException($"Value can't be null or empty", nameof(rowId));
            }

            RowChanges rowChanges;
            return (rows.TryGetValue(rowId, out rowChanges) && rowChanges.Changes.Any());

        }

        /// <summary>
        /// Checks whether a row has changes of a specific type.
        /// </summary>
        /// <param name="rowId">
        /// The ID of the row.
        /// </param>
        /// <param name="type">
        /// The type of change.
        /// </param>
        /// <returns>True if the row has any changes of the specific type, otherwise false.</returns>
        public bool HasChangesOfType(string rowId, Change.ChangeType type)
        {
            if (string.IsNullOrEmpty(rowId))
            {
                throw new ArgumentException($"Value can't be null or empty", nameof(rowId));
            }

            RowChanges rowChanges;
            return (rows.TryGetValue(rowId, out rowChanges) && rowChanges.Changes.Any(c => c.type == type));
        }

        /// <summary>
        /// Gets each change's coordinates.
        /// </summary>
        /// <param name="type">
        /// The type of change.
        /// </param>
        /// <returns>A collection of coordinates for each row matching the change type.</returns>
        public IEnumerable<PlanningSheetCoordinate> GetChangesCoordinates(Change.ChangeType type)
        {
            foreach (var row in rows)
            {
                foreach (Change change in row.Value.Changes.Where(c => c.type == type))
                {
                    yield return new PlanningSheetCoordinate(row.Key, change.ColumnId);
                }
            }
        }


        /// <summary>
        /// Checks whether a row has a non-cell note change in the ChangeList for the given coordinates.
        /// </summary>
        /// <param name="rowId">
        /// The account ID for the row.
        /// </param>
        /// <param name="columnId">
        /// The coulmn ID of the element.
        /// </param>
        /// <returns>True if the row has a change for the given ID, otherwise false.</returns>
        public bool HasChangeNotCellNote(string rowId, ColumnId columnId)
        {
            if (columnId == null) throw new ArgumentNullException(nameof(columnId));
            if (string.IsNullOrEmpty(rowId))
            {
                throw new ArgumentException($"Value can't be null or empty", nameof(rowId));
            }

            RowChanges rowChanges;
            if (rows.TryGetValue(rowId, out rowChanges))
            {
                // Note changes are skipped. A modeled change also matches when its driver
                // dictionary has the column's value as a key.
                return rowChanges.Changes?.Any(c =>
                           !(c.type == Change.ChangeType.deleteCellNote || c.type == Change.ChangeType.addCellNote)
                           && (c.ColumnId == columnId || c.type == Change.ChangeType.modeledCell && c.DriversAndDimensions?.Any(d => d.Key == columnId.Value) == true)
                       ) == true;
            }

            return false;
        }

        /// <summary>
        /// Finds the given change for the given coordinates.
        /// </summary>
        /// <param name="rowId">
        /// The account ID for the row.
        /// </param>
        /// <param name="type">
        /// The change type.
        /// </param>
        /// <param name="columnId">
        /// The coulmn ID of the element.
        /// </param>
        /// <returns>The change, null if not found.</returns>
        public Change FindChange(string rowId, Change.ChangeType type, ColumnId columnId)
        {
            if (string.IsNullOrEmpty(rowId))
            {
                throw new ArgumentException($"Value can't be null or empty", nameof(rowId));
            }

            RowChanges rowChanges;
            if (!rows.TryGetValue(rowId, out rowChanges))
            {
                return null;
            }

            return rowChanges.Changes.FirstOrDefault(c =>
            {
                // columnId is dereferenced only for modeled changes that do not match by
                // reference, so a null column fails only on that path.
                if (c.type == type && (c.ColumnId == columnId ||
                                       (c.type == Change.ChangeType.modeledCell && c.DriversAndDimensions.ContainsKey(columnId.Value))))
                {
                    return true;
                }

                return false;
            });

        }


        /// <summary>
        /// Deletes a given change for the given row.
        /// </summary>
        /// <param name="rowId">
        /// The account ID for the row.
        /// </param>
        /// <param name="chg">
        /// The change to be deleted.
        /// </param>
        public void DeleteChange(string rowId, Change chg)
        {
            if (string.IsNullOrEmpty(rowId))
            {
                throw new ArgumentException($"Value can't be null or empty", nameof(rowId));
            }

            RowChanges row;
            if (rows.TryGetValue(rowId, out row))
            {
                row.Remove(chg);
                if (!row.Changes.Any())
                {
                    rows.Remove(rowId);
                }
            }
            // The count goes down even when the row or the change is not found, so the count can
            // drift from the actual number of changes.
            this.ChangeCount--;
        }

        private static bool UncommitedRow(IEnumerable<Change> changes)
        {
            if (changes == null) throw new ArgumentNullException(nameof(changes));
            // A row holding an addSplit or splitRow change does not yet exist on the server, so
            // deleting it drops the row completely.
            return changes.Any(c => c.type == Change.ChangeType.addSplit || c.type == Change.ChangeType.splitRow);
        }

        /// <summary>
        /// Finds the given row and deletes it, if it is uncommitted.
        /// </summary>
        /// <param name="rowId">
        /// The account ID for the row.
        /// </param>
        /// <returns>True if deleted, false otherwise.</returns>
        public bool DeleteRowIfUncommitted(string rowId)
        {
            if (string.IsNullOrEmpty(rowId))
            {
                throw new ArgumentException($"Value can't be null or empty", nameof(rowId));
            }

            RowChanges rowChanges;
            if (!rows.TryGetValue(rowId, out rowChanges))
            {
                return false;
            }

            if (!UncommitedRow(rowChanges.Changes))
            {
                return false;
            }
            rows.Remove(rowId);
            // Only one is subtracted, however many changes the row held; DeleteRowChanges
            // subtracts the full count instead.
            this.ChangeCount--;
            return true;
        }

        /// <summary>
        /// Removes all changes for a given row.
        /// </summary>
        /// <param name="rowId">
        /// The account ID for the row.
        /// </param>
        public void DeleteRowChanges(string rowId)
        {
            if (string.IsNullOrEmpty(rowId))
            {
                throw new ArgumentException($"Value can't be null or empty", nameof(rowId));
            }

            RowChanges rowChanges;
            if (rows.TryGetValue(rowId, out rowChanges))
            {
                // The count is taken before the row is removed.
                ChangeCount -= rowChanges.Changes.Count();
                rows.Remove(rowId);
            }
        }

        /// <summary>
        /// Adds a change for a given row.
        /// </summary>
        /// <param name="rowId">
        /// The account ID for the row.
        /// </param>
        /// <param name="rowInfo">
        /// The row of the data.
        /// </param>
        /// <param name="chg">
        /// The change to be added.
        /// </param>
        /// <returns>True if the change has been added, false if the change could not be added.</returns>
        public bool AddChange(string rowId, RowInfo rowInfo, Change chg)
        {
            if (string.IsNullOrEmpty(rowId))
            {
                throw new ArgumentException($"Value can't be null or empty", nameof(rowId));
            }

            if (rowInfo == null) throw new ArgumentNullException(nameof(rowInfo));
            if (chg == null) throw new ArgumentNullException(nameof(chg));

            bool redecorateRow = false;
            RowChanges rowChanges = null;
            Change change = null;

            if (rows.TryGetValue(rowId, out rowChanges))
            {
                // An existing row always holds at least one change, because DeleteChange removes
                // rows that become empty.
                Change firstChange = rowChanges.Changes.First();
                // For split-row entries the plan is not compared. Otherwise the row's identity
                // fields must match, or the change would land on the wrong row.
                if (firstChange.type != Change.ChangeType.splitRow && !IsSameLevel(rowChanges.RowInfo.Plan, rowInfo.Plan))
                {
                    throw new ArgumentException($"Plan must match existing row changes", nameof(rowInfo));
                }
                if (!string.Equals(rowChanges.RowInfo.AccountId, rowInfo.AccountId, StringComparison.Ordinal))
                {
                    throw new ArgumentException($"AccountId must match existing row changes", nameof(rowInfo));
                }
                if (!string.Equals(rowChanges.RowInfo.AccountSplitId, rowInfo.AccountSplitId, StringComparison.Ordinal))
                {
                    throw new ArgumentException($"AccountSplitId must match existing row changes", nameof(rowInfo));
                }
                if (!string.Equals(rowChanges.RowInfo.ParentAccountSplitId, rowInfo.ParentAccountSplitId, StringComparison.Ordinal))
                {
                    throw new ArgumentException($"ParentAccountSplitId must match existing row changes", nameof(rowInfo));
                }

                if (rowChanges.RowInfo.IsSplit != rowInfo.IsSplit)
                {
                    throw new ArgumentException($"IsSplit must match existing row changes", nameof(rowInfo));
                }
                if (chg.type == Change.ChangeType.renameSplit && !string.Equals(rowChanges.RowInfo.AccountSplitName, rowInfo.AccountSplitName, StringComparison.Ordinal))
                {
                    rowChanges.RowInfo.AccountSplitName = rowInfo.AccountSplitName;
                    redecorateRow = true;
                }
                // Changes are unique per type and column; a repeat updates the existing entry in
                // place.
                change = rowChanges.Changes.FirstOrDefault(c => c.type == chg.type && c.ColumnId == chg.ColumnId);
            }

            if (change != null)
            {
                if (chg.type == Change.ChangeType.gridCell)
                {
                    change.IsFormula = chg.IsFormula;
                    // Repeating a grid-cell edit with the same value is not counted; a change to
                    // the formula flag alone is not counted either.
                    if (chg.value != change.value)
                    {
                        change.value = chg.value;
                        redecorateRow = true;
                    }
                }
                else
                {
                    change.value = chg.value;
                    change.CellNoteText = chg.CellNoteText;
                    redecorateRow = true;
                }
            }
            else
            {
                if (rowChanges == null)
                {
                    rowChanges = new RowChanges(rowInfo);
                    rows.Add(rowId, rowChanges);
                }
                rowChanges.Add(chg);
                redecorateRow = true;
            }

            // The count grows by one for every accepted add or update, so it counts edits and not
            // distinct entries.
            if (redecorateRow) { ChangeCount++; }

            return redecorateRow;
        }

        public bool UncommitedRow(string rowId)
        {
            if (string.IsNullOrEmpty(rowId))
            {
                throw new ArgumentException($"Value can't be null or empty", nameof(rowId));
            }

            bool result = false;
            RowChanges rowChanges = null;
            if (rows.TryGetValue(rowId, out rowChanges))
            {
                result = UncommitedRow(rowChanges.Changes);
            }
            return result;
        }

        public RowChanges FindRow(string rowId)
        {
            if (string.IsNullOrEmpty(rowId))
            {
                throw new ArgumentException($"Value can't be null or empty", nameof(rowId));
            }

            RowChanges rowChanges;
            if (!rows.TryGetValue(rowId, out rowChanges))
            {
                return null;
            }

            return rowChanges;
        }

        public void UpdateRow(string oldRowId, string newRowId)
        {
            if (string.IsNullOrEmpty(oldRowId))
            {
                throw new ArgumentException($"Value can't be null or empty", nameof(oldRowId));
            }

            if (string.IsNullOrEmpty(newRowId))
            {
                throw new ArgumentException($"Value can't be null or empty", nameof(newRowId));
            }

            RowChanges rowChanges;
            if (!rows.TryGetValue(oldRowId, out rowChanges))
            {
                throw new ArgumentException("No changes exist with the given row ID", nameof(oldRowId));
            }
            rows.Remove(oldRowId);

            // The row info's account is renamed only if it was the key; a split row's account id
            // stays as it is.
            if (oldRowId.Equals(rowChanges.RowInfo.AccountId, StringComparison.Ordinal))
            {
                rowChanges.RowInfo.AccountId = newRowId;
            }

            // If newRowId already exists, Add throws after the old key has already been removed.
            rows.Add(newRowId, rowChanges);
        }

        static bool IsSameLevel(string existingLevelId, string newLevelId)
        {
            if (string.Equals(existingLevelId, newLevelId, StringComparison.Ordinal))
            {
                return true;
            }

            var planNew = 0;
            var planExisting = 0;

            if (Int32.TryParse(existingLevelId, NumberStyles.Integer, CultureInfo.InvariantCulture, out planExisting) &&
                Int32.TryParse(newLevelId, NumberStyles.Integer, CultureInfo.InvariantCulture, out planNew))
            {
                // If they're the same levels, then don't consider them different.
                if (Math.Abs(planNew) == Math.Abs(planExisting))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
