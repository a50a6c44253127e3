using System;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.ExcelPlanning;
using SheetBeans;
using Instance = ElvaVio.Common.Instance;

namespace ElvaVio.OfficeConnect.Planning.Sheets.AccountSplit
{
    /// <summary>
    /// This object is used to handle all actions against splits within the account tree.
    /// </summary>
    public class AccountSplitController
    {
        #region JSON response constants

        /// <summary>
        /// Row id the server gives a split that has not been committed yet; the add-row response
        /// carries the new split's cell values under this row id.
        /// </summary>
        private const string UncommittedSplitId = "S-1";

        #endregion
        
        /// <summary>
        /// Throws when the sheet, the session or the session's client is null, so later members can
        /// use them without null checks. The instance may still be null.
        /// </summary>
        public AccountSplitController(ISheet sheet, ISessionInformation sessionInformation)
        {
            SelectedSheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            ConnectionInfoProvider = sessionInformation ?? throw new ArgumentNullException(nameof(sessionInformation));
            AdaptiveAPI = sessionInformation.AdaptiveClient ?? throw new ArgumentException("sessionInformation must contain a AdaptiveAPI");
            Instance = sessionInformation.Instance;
        }

        public ISheet SelectedSheet { get; }

        public IConnectionInfoProvider ConnectionInfoProvider { get; }

        public Instance Instance { get; private set; }

        private AdaptiveAPI AdaptiveAPI { get;}

        /// <summary>
        /// Indicates if a new split can be added to SelectedSheet.SelectedRow.
        /// </summary>
        /// <returns>true if a new split can be added; otherwise, false.</returns>
        public bool CanAddSplitToSelectedRow => this.CanAddSplit(this.SelectedSheet.SelectedRow);

        /// <summary>
        /// Indicates if a new split can be added to a particular row.
        /// </summary>
        /// <param name="row">the row being tested</param>
        /// <returns>true if a new split can be added; otherwise, false.</returns>
        public bool CanAddSplit(AccountTreeNode row)
        {
            // A null row, a sheet where split edits do not apply, a total row or a row without an
            // account id can never take a split.
            if (row == null || !this.IsSplitEditApplicable() || row.IsTotal || string.IsNullOrEmpty(row.acctId))
            {
                return false;
            }

            // Group nodes and other totalized/aggregated rows cannot be split, because they have no unique account ids
            if (row.groupRow || row.stGroupRow || row.totalForGroupRow)
            {
                return false;
            }

            //WD-410962-C allow split only for custom account in case when secured Standard Sheet
            if ((Instance?.AreElementsSecured ?? false) && !row.CanAddSplitOnStandardSheet) return false;

            //WD-751875 Restrict adding splits to Plan By Delta accounts in Deltas Only version.
            if (this.SelectedSheet.SheetModel.IsPlanByDelta(row.acctId) && this.SelectedSheet.Version?.VersionType != VersionType.Delta)
            {
                return false;
            }

            //WD-801428 Don't allow splits if there is a lock on the account
            if (row.IsLocked)
            {
                return false;
            }

            //WD-865081 Don't allow adding a split at the account level if we have axis splits.
            if (row.FirstChild != null && !row.FirstChild.IsSplit)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Indicates if the split on SelectedSheet.SelectedRow can be edited.
        /// </summary>
        /// <returns>true if the split on SelectedSheet.SelectedRow can be edited; otherwise, false.</returns>
        public bool CanEditSplitAtSelectedRow => this.CanEditSplit(this.SelectedSheet.SelectedRow);

        /// <summary>
        /// Only an existing split row on an editable sheet can be renamed or deleted, and only
        /// while that row is not locked.
        /// </summary>
        public bool CanEditSplit(AccountTreeNode row)
        {
            return row != null && this.IsSplitEditApplicable() && row.IsSplit && !row.IsLocked;
        }

        private bool IsSplitEditApplicable()
        {
            // Split edits need a loaded model with a current serial id, a grid, a sheet that is
            // writable and not in cell edit mode, and the Standard sheet type.
            return SelectedSheet != null &&
                   SelectedSheet.SheetModel != null &&
                   SelectedSheet.HasCurrentSerialId &&
                   SelectedSheet.AccountTree.grid != null &&
                   !SelectedSheet.IsReadOnly &&
                   !SelectedSheet.IsInEditMode &&
                   SelectedSheet.PlanningSheetType == APSheetType.Standard;
        }

        /// <summary>
        /// Adds a split to SelectedSheet.SelectedRow.
        /// </summary>
        /// <param name="splitName">the name of the new split</param>
        /// <returns>The new row, or null if the split was not added.</returns>
        public AccountTreeNode AddSplitToSelectedRow(string splitName)
        {
            return this.AddSplit(this.SelectedSheet.SelectedRow, splitName);
        }

        /// <summary>
        /// Throws on a null row. Returns null when the row cannot take a split or the server call
        /// fails (its messages are shown), and then the sheet is left as it was.
        /// </summary>
        public AccountTreeNode AddSplit(AccountTreeNode row, string splitName)
        {
            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            if (!this.CanAddSplit(row))
            {
                return null;
            }

            // In view by plan the level comes from the plan node above a split, or from the row
            // itself, with non-digits removed. Otherwise the sheet's own level is used.
            var viewByAccounts = this.SelectedSheet.ViewByMode == ViewMode.ViewByPlan;
            var accountId = this.GetAccountId(row);
            // A new split goes under the account row, so choosing an existing split row adds a
            // sibling next to it.
            var parentRow = row.IsSplit ? row.parent : row;
            var levelId = viewByAccounts
                ? Utilities.RemoveNonNumerics(row.IsSplit ? GetLevelIdForSplitRowInViewByPlan(row) : parentRow.acctId)
                : this.SelectedSheet.LevelId;

            // A null name is sent to the server as an empty string.
            splitName = splitName ?? string.Empty;

            var response= this.AdaptiveAPI.AddRow(SelectedSheet, ConnectionInfoProvider, levelId, Utilities.RemoveIdPrefixes(accountId), row.acctId, splitName);
            if (response?.Success == false)
            {
                Utilities.standardErrorMsg(Utilities.CheckResponseForError(response));
            }

            return response?.Success == true ? HandleAddSplitResponse(response, row, parentRow, levelId, accountId) : null;


        }

        /// <summary>
        /// Mirrors a successful add in the tree, the sheet rows and the change list. The steps run
        /// in order: tree node, sheet row, first-split scaffolding, population, grouping, change,
        /// persist.
        /// </summary>
        private AccountTreeNode HandleAddSplitResponse(ExcelPlanningResponse response, AccountTreeNode row, AccountTreeNode parentRow, string levelId, 
            string accountId)
        {
            // True only for the first split of a plain account. The parent then becomes a locked
            // header and gets a total row.
            var addParentNode = !row.IsSplit && parentRow.FirstChild == null;

            GridCell[] newCells = null;
            var results = response.Sheet.FeederResponseJson.Results;

            var headers = SelectedSheet.SheetModel.header;
            // For a first split, the parent row's cells are copied and only the formatting of
            // dimension cells is cleared.
            if (addParentNode)
            {
                //Performance optimization - no need to call update on Dev to populate the first row cells.
                //API add row populates the first cell with the info, we just have to copy i to the second row
                newCells = parentRow.dataRow.Select(g => 
                    headers[g.Index].type == Header.ColType.dimension
                        ? new GridCell(g.Index, string.Empty, g.value, g.fmlaNdx, g.nteNdx, g.splitable)
                        : g).ToArray();

            }
            else
            {
                //response feeder cells are of 2 rows, 0-parent row, 1-split row, create new dictionary with column as a key AND value  
                //where row is S-1
                var values = results.Cells.
                    Where(c => c.Coordinate.Row.Equals(UncommittedSplitId, StringComparison.OrdinalIgnoreCase)).
                    ToDictionary(c => c.Coordinate.Column, c => c.Value.StringValue);

                // Cells are numbered from 1 because the description column is skipped. Each
                // column's flags are taken from the existing first child at the same position, so
                // a later split assumes the first child has the same columns.
                newCells = headers
                    .Where(h=>h.type != Header.ColType.desc)
                    .Select((c, index) =>
                    {
                        var cellIndex = index + 1;
                        var flag = parentRow.FirstChild.dataRow[index].flags;
                        //set empty value if column not found - for rows with data in base period,new column is not created in db ->no value sent in reponse
                        var value = values.TryGetValue(c.id, out string v) ? v ?? string.Empty : string.Empty;
                        return new GridCell(cellIndex, flag, value, string.Empty, string.Empty, true);
                    }
                    ).ToArray();
            }

            // Reads the label and id of the new row from the first command. An empty command list
            // would fail here.
            Command command = results.Commands.FirstOrDefault();
            var newRowNode = this.SelectedSheet.AccountTree.InsertTreeNodeLastChild(
                parentRow,
                command.Arguments.Label,
                newCells,
                command.Arguments.Id ?? string.Empty,
                true,
                true,
                false);

            //WD-437296: performance issues : Delete/Add Split - too much clicking
            RowSplitHelper rowSplitHelper = this.SelectedSheet.GetRowSplitHelper(parentRow.xlRow, addParentNode);

            int rowIndex = newRowNode.xlRow;
            this.SelectedSheet.InsertRow(rowIndex);
            this.SelectedSheet.ApplyRowFormatting(rowIndex);

            if (addParentNode)
            {
                var totalCells = this.SelectedSheet.SheetModel.header.Skip(1).
                    Select((cell, index) => new GridCell(index + 1, GetCellStyleClass(cell), string.Empty, 
                        string.Empty, string.Empty, true)).ToArray();

                // The total row id is the parent id with a "T_" prefix, for example "T_A123".
                var totalAccountId = $"T_{parentRow.acctId}";

                var totalRow = this.SelectedSheet.AccountTree.InsertTreeNodeLastChild(parentRow, Strings.TotalRowLabel, totalCells, totalAccountId, false, false, false);

                // Once split, both the parent row and the total row are read only, and values are
                // entered only on split rows.
                parentRow.CanEdit = false;
                totalRow.CanEdit = false;

                this.SelectedSheet.InsertRow(totalRow.xlRow);
                this.SelectedSheet.ApplyRowFormatting(totalRow.xlRow);

                // The parent's cells are replaced by locked cells, or shadow cells for comparison
                // columns, and its data is cleared.
                var firstCells = this.SelectedSheet.SheetModel.header.Skip(1).
                    Select((cell, index) => new GridCell(
                        index + 1, 
                        cell.ComparisonVersion != null ? "c_shd" : "c_lck",
                        string.Empty, string.Empty, string.Empty, true)).ToArray();

                parentRow.dataRow = firstCells;
                this.SelectedSheet.ClearData(parentRow);
                this.SelectedSheet.ApplyRowFormatting(parentRow.xlRow);
            }

            // Population and the helper update run after all row inserts, so the sheet row indexes
            // are final.
            this.SelectedSheet.PopulateRow(newRowNode, results.Cells, Change.ChangeType.addSplit);
            rowSplitHelper.UpdateRow(rowIndex);

            this.SelectedSheet.GroupAccounts();

            var changeForNewRow = new Change(
                Change.ChangeType.addSplit,
                this.SelectedSheet.GetTimeslots(newRowNode, results.Cells, false));

            this.SelectedSheet.AddChange(
                command.Arguments.Id,
                new RowInfo(levelId, accountId, command.Arguments.Id, null, command.Arguments.Label, true),
                changeForNewRow);

            // Runs last, so the stored tree holds the new node and any total node.
            this.SelectedSheet.PersistAccountTree();

            return newRowNode;
        }

        /// <summary>
        /// Comparison columns take precedence over locked columns, and locked columns over rollup
        /// columns. A plain editable column gets no style class.
        /// </summary>
        private static string GetCellStyleClass(Header header)
        {
            if (header.ComparisonVersion != null)
            {
                return "c_shd";
            }
            else if (!header.isEditable)
            {
                return "c_lck";
            }            
            else if (header.type == Header.ColType.timeRollup)
            {
                return "c_rlp";
            }

            return string.Empty;
        }

        /// <summary>
        /// Deletes the split from SelectedSheet.SelectedRow.
        /// </summary>
        public void DeleteSplitAtSelectedRow()
        {
            this.DeleteSplit(this.SelectedSheet.SelectedRow);
        }

        /// <summary>
        /// Throws on a null row and ignores rows that fail CanEditSplit. A model timeout
        /// invalidates the serial id and leaves the sheet unchanged.
        /// </summary>
        public void DeleteSplit(AccountTreeNode row)
        {
            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            if (!this.CanEditSplit(row))
            {
                return;
            }

            var response = this.AdaptiveAPI.DeleteRow(
                this.SelectedSheet.VersionId, 
                this.ConnectionInfoProvider, 
                this.SelectedSheet.SerialId,
                this.SelectedSheet.InstanceCode,
                this.SelectedSheet.SheetId,
                this.SelectedSheet.LevelId,
                out var error,
                row.acctId, 
                "1", 
                string.Empty,
                true,
                0.0);

            if (AdaptiveAPI.GetErrorType(error) == WebServiceErrorType.ModelTimeOut)
            {
                this.SelectedSheet.InvalidateModelSerialId();
                return;
            }

            if (response == null || !response.success)
            {
                return;
            }

            // Timeslots are read before the node is removed, while the split row still holds its
            // data.
            var splitRow = row;
            var slots = this.SelectedSheet.GetTimeslots(splitRow, response.Results.cells, false);

            // A split that was added and not yet committed is simply dropped from the change list.
            // For a committed split, its pending changes are removed and a delete change is
            // recorded further down.
            var deletedRowOnLoad = this.SelectedSheet.ChangeList.DeleteRowIfUncommitted(splitRow.acctId);

            if (!deletedRowOnLoad)
            {
                this.SelectedSheet.ChangeList.DeleteRowChanges(splitRow.acctId);
            }

            this.SelectedSheet.AccountTree.deleteNodeByAccountId(splitRow.acctId);

            // The first child is checked after the split node has been removed. If it is a total,
            // the deleted split was the last one and the parent becomes a plain account again.
            var totalRowExists = splitRow.parent.FirstChild?.IsTotal ?? false;
            var totalRow = totalRowExists ? splitRow.parent.FirstChild : null;

            // The helper is taken before the sheet rows are deleted, while the split's sheet row
            // index is still valid.
            RowSplitHelper rowSplitHelper = this.SelectedSheet.GetRowSplitHelper(splitRow.xlRow, totalRowExists);
            this.SelectedSheet.DeleteRow(splitRow.xlRow);

            if (totalRowExists)
            {
                this.SelectedSheet.AccountTree.deleteNodeByAccountId(totalRow.acctId);
                this.SelectedSheet.DeleteRow(totalRow.xlRow);

                // The parent becomes editable again and takes its dimension cells from the deleted
                // split, locked.
                splitRow.parent.CanEdit = true;

                //We do not call UpdateRow here, and set formula on dimensions, because of performance issues.
                //The value in the first row remains untouched as in desktop.
                //We populate the row with dimension info from the second row.
                //The change handler makes sure this change(dimensions) are ignored when user changes anything in the row.
                var headers = this.SelectedSheet.SheetModel.header;
                splitRow.parent.dataRow = splitRow.dataRow.Select(g =>
                headers[g.Index].type == Header.ColType.dimension
                    ? new GridCell(g.Index, "c_lck", g.value, g.fmlaNdx, g.nteNdx, g.splitable)
                    : g).ToArray();

                //Apply formatting since we did not call update row on the split parent row.
                this.SelectedSheet.ApplyRowFormatting(splitRow.parent.xlRow);
            }

            this.SelectedSheet.PopulateRow(splitRow.parent, response.Results.cells, Change.ChangeType.deleteSplit);
            rowSplitHelper.UpdateRow(splitRow.parent.xlRow);

            this.SelectedSheet.GroupAccounts();

            if (!deletedRowOnLoad)
            {
                var viewByAccounts = this.SelectedSheet.ViewByMode == ViewMode.ViewByPlan;
                var accountId = this.GetAccountId(splitRow);
                var levelId = viewByAccounts
                    ? Utilities.RemoveNonNumerics(GetLevelIdForSplitRowInViewByPlan(splitRow))
                    : this.SelectedSheet.LevelId;

                var change = new Change(Change.ChangeType.deleteSplit);
                // Uses the first command of the response, so an empty command list would throw
                // here.
                this.SelectedSheet.AddChange(response.Results.command[0].args.id,
                    new RowInfo(levelId, accountId, splitRow.acctId, null, splitRow.name, true),
                    change);
                // After the last split is removed, the parent's restored values are also recorded
                // as a parent-row update.
                if (totalRowExists)
                {
                    change = new Change(Change.ChangeType.parentRowUpdate,
                        slots);
                    this.SelectedSheet.AddChange(splitRow.parent.acctId,
                        new RowInfo(levelId, accountId, null, null, null, false),
                        change);
                }
            }

            this.SelectedSheet.PersistAccountTree();
        }

        /// <summary>
        /// Gets the account ID for the account that the split is associated with.
        /// </summary>
        /// <param name="splitAccount"></param>
        /// <returns></returns>
        private string GetAccountId(AccountTreeNode splitAccount)
        {
            //Append A to compare with level id on PlanByAccount
            if (this.SelectedSheet.ViewByMode == ViewMode.ViewByPlan)
            {
                return string.Concat("A", this.SelectedSheet.theSelectedAccount);
            }
            else if (!splitAccount.IsSplit)
            {
                return splitAccount.acctId;
            }
            else
            {
                // Need to run up the tree to find the associated account id.
                var accountRow = splitAccount.parent;
                // Walks up the tree until it reaches an "A" row. The loop assumes such an ancestor
                // exists, and fails at the root if none does.
                while (!accountRow.acctId.StartsWith("A", StringComparison.OrdinalIgnoreCase))
                {
                    accountRow = accountRow.parent;
                }

                return accountRow.acctId;
            }
        }

        /// <summary>
        /// Returns the nearest ancestor whose id starts with "P" or "-P", or the root when there is
        /// none.
        /// </summary>
        private static string GetLevelIdForSplitRowInViewByPlan(AccountTreeNode row)
        {
            var nodeRow = row.parent;
            while (!nodeRow.acctId.StartsWith("P", StringComparison.OrdinalIgnoreCase) && 
                   !nodeRow.acctId.StartsWith("-P", StringComparison.OrdinalIgnoreCase) && 
                   nodeRow.parent != null)
            {
                nodeRow = nodeRow.parent;
            }
            return nodeRow.acctId;
        }

        /// <summary>
        /// Renames the split on SelectedSheet.SelectedRow.
        /// </summary>
        /// <param name="newName"></param>
        public void RenameSplitAtSelectedRow(string newName)
        {
            this.RenameSplit(this.SelectedSheet.SelectedRow, newName, true);
        }

        /// <summary>
        /// Null rows and rows that fail CanEditSplit are ignored. When addChange is false, only the
        /// tree and the sheet row are updated.
        /// </summary>
        public void RenameSplit(AccountTreeNode splitRow, string newName, bool addChange)
        {
            if (splitRow == null || !this.CanEditSplit(splitRow))
            {
                return;
            }

            splitRow.RenameSplit(newName);
            // An empty cell list is passed, so only the label is refreshed and no values change.
            this.SelectedSheet.PopulateRow(splitRow, Enumerable.Empty<Cell>(), Change.ChangeType.renameSplit);

            if (addChange)
            {
                var viewByAccounts = this.SelectedSheet.ViewByMode == ViewMode.ViewByPlan;
                var accountId = this.GetAccountId(splitRow);
                // Here the level id is the plan level id with non-digits removed, as in add and
                // delete.
                var levelId = viewByAccounts
                    ? Utilities.RemoveNonNumerics(GetLevelIdForSplitRowInViewByPlan(splitRow))
                    : this.SelectedSheet.LevelId;

                var change = new Change(Change.ChangeType.renameSplit);
                this.SelectedSheet.AddChange(splitRow.acctId,
                    new RowInfo(levelId, accountId, splitRow.acctId, null, splitRow.name, true),
                    change);
            }
        }
    }
}
