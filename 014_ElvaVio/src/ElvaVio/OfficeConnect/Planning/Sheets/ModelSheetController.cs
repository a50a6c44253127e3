/*
 * Decides whether a row of a modeled planning sheet may be added, deleted or split, and carries
 * those actions out. Each action calls the adaptive client inside
 * SessionInformation.ExecuteAction, then mirrors the server result locally: it updates the account
 * tree, inserts or removes worksheet rows, writes cell values and records the change in the
 * sheet's change list. The fields _acctId, _parentAccountId, _accountName and _isSplit are shared
 * state; setupDriverAndColumnNumbers fills them before every server call, and the rest of the same
 * action reads them. The Can* methods are the gates for these actions, but AddRow, DeleteRow and
 * SplitRow do not call them, so callers must check first. Formatting, styling, cell refresh and
 * timeout warnings go through virtual hooks that do nothing here and are meant to be overridden.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using SheetBeans;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.OfficeConnect.Planning.Windows;
using ElvaVio.OfficeConnect.Planning.Sheets.AccountSplit;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.ExcelPlanning;
using ElvaVio.Common;
using Dimension = ElvaVio.Planning.Client.ExcelPlanning.Dimension;
using DimensionValue = ElvaVio.Planning.Client.ExcelPlanning.DimensionValue;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// model sheet controller
    /// </summary>
    public class ModelSheetController
    {
        #region fields and properties

        /// <summary>
        /// The dummy column.
        /// </summary>
        private const string DummyColumn = "1";

        /// <summary>
        /// Parent row id returned by GetRowIds. DeleteRow checks whether it contains "A" or "S" to
        /// choose the account id written into the delete change record.
        /// </summary>
        private string _parentAccountId;

        /// <summary>
        /// Split flag returned by GetRowIds for the target row. DeleteRow stores it in the RowInfo
        /// of the deleteSplit change.
        /// </summary>
        private bool _isSplit;

        /// <summary>
        /// Row label returned by GetRowIds. DeleteRow uses it as the label of the deleteSplit
        /// change record.
        /// </summary>
        private string _accountName;

        /// <summary>
        /// Account id of the row being acted on, used both as the server call target and as the
        /// change-list key. It is overwritten by each call to setupDriverAndColumnNumbers and keeps
        /// its last value between actions.
        /// </summary>
        private string _acctId;

        /// <summary>
        /// Gets the session information.
        /// </summary>
        /// <value>The session information.</value>
        protected ISessionInformation SessionInformation { get; }

        /// <summary>
        /// Gets the active sheet.
        /// </summary>
        /// <value>The active sheet.</value>
        public ISheet ActiveSheet { get; }

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelSheetController" /> class.
        /// </summary>
        /// <param name="sessionInformation">The session information.</param>
        /// <param name="activeSheet">The active sheet.</param>
        /// <exception cref="System.ArgumentNullException">
        /// </exception>
        public ModelSheetController(ISessionInformation sessionInformation, ISheet activeSheet)
        {
            // Both dependencies are checked once here, so the rest of the class uses
            // SessionInformation and ActiveSheet without null checks on the fields themselves.
            this.SessionInformation = sessionInformation ?? throw new ArgumentNullException("sessionInformation");
            this.ActiveSheet = activeSheet ?? throw new ArgumentNullException("activeSheet");
        }

        #endregion

        #region private methods

        #region methods for add/delete/split serial operations
        /// <summary>
        /// Setup the driver and column numbers.
        /// </summary>
        /// <param name="rowNode">The row node.</param>
        private bool setupDriverAndColumnNumbers(AccountTreeNode rowNode)
        {
            // With a null rowNode GetRowIds is not called, so _acctId becomes null while the three
            // out fields keep whatever values an earlier call left in them.
            this._acctId = rowNode != null ? this.ActiveSheet.GetRowIds(rowNode, out this._parentAccountId, out this._accountName, out this._isSplit) : null;
            // When the row yields no id (null, empty or whitespace), the sheet's input account is
            // used as the target instead.
            if (string.IsNullOrWhiteSpace(this._acctId))
            {
                if (this.ActiveSheet.SheetModel.InputAccountId != null)
                {
                    // The input account id is prefixed with "A" to form a row id; for example an
                    // InputAccountId of 42 gives "A42".
                    this._acctId = "A" + this.ActiveSheet.SheetModel.InputAccountId;
                }
            }

            // Reached when neither the row nor the sheet model supplies an id.
            if (string.IsNullOrWhiteSpace(this._acctId))
            {
                // The user is shown the saving-values error and the caller skips its server call.
                // Inside ExecuteAction this means AddRow returns null and DeleteRow and SplitRow
                // change nothing.
                ApplicationMessageBox.Show(Strings.SavingValuesError);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Return true if the cell should be included in the update amp; add/split row/
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <returns>
        ///   <c>true</c> if the cell should be included; otherwise, <c>false</c>.
        /// </returns>
        private bool ShouldIncludeCellUpdate(Cell cell)
        {
            // Blank cells never produce an update, whatever their column.
            bool hasValue = !cell.Value.IsBlank;
            if (!hasValue)
            {
                return false; // skipped empty cells
            }

            // Decision for columns whose id starts with "dr": a column missing from dimsAndDrivers
            // is included; an editable one is included; a read-only one that cannot split is
            // excluded; a read-only one that can split is included unless it is a NumberColumn
            // marked IsDisplayOnly.
            if (cell.Coordinate.Column.StartsWith("dr", StringComparison.Ordinal))
            {
                if (this.ActiveSheet.SheetModel.dimsAndDrivers.TryGetValue(cell.Coordinate.Column, out ColumnItem column))
                {
                    if (column.IsReadOnly)
                    {
                        if (column.CanSplit)
                        {
                            NumberColumn colNum = column as NumberColumn;
                            // For example, a read-only splittable column of another ColumnItem
                            // type gives colNum null and is included; a display-only NumberColumn
                            // is excluded.
                            return colNum == null || colNum.IsDisplayOnly == false;  // Exclude if and only if the line is a display driver
                        }
                        return false;
                    }
                    // existing drivers (can be editable by user)
                    return true;
                }

                // A "dr" column that dimsAndDrivers does not know is still sent.
                return true;
            }

            // For columns whose id starts with "dim", inclusion depends only on whether
            // sheetColumnsById knows the column.
            if (cell.Coordinate.Column.StartsWith("dim", StringComparison.Ordinal) && hasValue)
            {
                return this.ShouldIncludeDimensionColumn(cell.Coordinate.Column);
            }

            // Columns whose id starts with "iv" are included only when dimsAndDrivers knows them
            // and they can split. An unknown "iv" column falls through to false.
            if (cell.Coordinate.Column.StartsWith("iv", StringComparison.Ordinal))
            {
                if (this.ActiveSheet.SheetModel.dimsAndDrivers.TryGetValue(cell.Coordinate.Column, out ColumnItem column))
                {
                    return column?.CanSplit ?? false;
                }
            }

            // Any other column prefix, for example a grid or time column, is left out of
            // split/add/delete updates.
            return false;
        }

        /// <summary>
        /// Return true if the columns should be included in the submitted requests
        /// </summary>
        /// <param name="column">The cell.</param>
        /// <returns>
        ///   <c>true</c> if the cell should be included; otherwise, <c>false</c>.
        /// </returns>
        private bool ShouldIncludeDimensionColumn(string column)
        {
            // sheetColumnsById is the same map AddRow uses to turn a column id into a header
            // index, so a dimension is sent only if the sheet lays it out.
            return this.ActiveSheet.SheetModel.sheetColumnsById.ContainsKey(column);
        }

        /// <summary>
        /// Concatenates the driver and dims.
        /// </summary>
        /// <param name="updates">The updates.</param>
        /// <param name="cell">The cell.</param>
        private void concatenateDriverAndDims(Dictionary<string, CellChangeValue> updates, Cell cell)
        {
            // A column supplied more than once in a results list keeps the last value seen.
            if (this.ShouldIncludeCellUpdate(cell))
            {
                // The update carries the raw string value of the cell, keyed by column id.
                updates[cell.Coordinate.Column] = new CellChangeValue(cell.Value.StringValue);
            }
        }

        /// <summary>
        /// Applies the row formatting.
        /// </summary>
        /// <param name="row">The row.</param>
        protected virtual void ApplyRowFormatting(int row)
        {
            // implement in parent classes
        }

        /// <summary>
        /// Checks the session timeout and warn.
        /// </summary>
        /// <param name="warning">The warning.</param>
        /// <returns>Return true if session timed out</returns>
        protected virtual bool CheckSessionTimeoutAndWarn(string warning)
        {
            // implement in parent classes
            return false;
        }

        #endregion

        #region sheed actions validation methods

        /// <summary>
        /// Checks if an operation could result in  a valid add/split/delete row serial context.
        /// </summary>
        /// <returns> Returns true if all conditions are satisfied.</returns>
        private bool IsSplitEditApplicable()
        {
            // AC-9399 - Breaks down user can't split row or add new row if user selected self
            if (this.ActiveSheet?.SheetModel?.sheetColumns == null || this.ActiveSheet.AccountTree?.grid == null)
            {
                // The column model and the account tree grid must both be loaded before any add,
                // delete or split can be offered.
                return false;
            }

            // executed against a valid model and serial id
            if (!this.ActiveSheet.HasCurrentSerialId)
            {
                // A current model serial id is required, since the server calls send it.
                return false;
            }

            // A read-only sheet, or one being edited, blocks every structural row change.
            if (this.ActiveSheet.IsReadOnly || this.ActiveSheet.IsInEditMode)
            {
                return false;
            }

            // Only Modeled sheets support these actions.
            if (this.ActiveSheet.PlanningSheetType != APSheetType.Modeled)
            {
                return false;
            }

            //AC-8438 - Prevent add/delete/split row on Modeled Sheets if the Level doesnt have children
            //AC-8800 - Allow Edits on Modeled sheets when the sheet is in Rollup Mode.
            if (!this.ActiveSheet.SheetModel.planHasChildren || this.ActiveSheet.theSelectedLevel.Contains(Strings.UncategorizedLevelIdentifier) || this.ActiveSheet.SheetModel.allowEditsInRollupMode)
            {
                // Don't allow edit on roll-up level. MACESSRC-3725
                Level selectedLevel = this.ActiveSheet.SelectedLevel;
                // Reached when the plan has no children, the selected level name contains the
                // uncategorized identifier, or rollup-mode edits are allowed. Even then, a
                // selected level whose workflow status is Rollup blocks the action. A null
                // selected level allows it.
                if (selectedLevel == null || selectedLevel.WorkflowStatus != WorkflowStatus.Rollup)
                {
                    // The only path that returns true.
                    return true;
                }
            }

            // For example, a plan with children on an ordinary level with rollup edits disabled
            // ends here.
            return false;
        }

        #region CanAddRow/CanDeleteRow/CanSplitRow

        /// <summary>
        /// Determines whether this instance can add a new row.
        /// </summary>
        /// <returns>
        /// returns true if a row can be added else false.
        /// </returns>
        public bool CanAddRow()
        {
            // Adding shares the common gate with delete and split.
            if (!this.IsSplitEditApplicable())
            {
                return false;
            }

            // Outside a DAC instance adding is always allowed once the gate passes. In a DAC
            // instance it is allowed only when the sheet does not disable add row.
            return !this.SessionInformation.IsDacInstance || !this.ActiveSheet.IsDisableAddRowPerDac;
        }

        /// <summary>
        /// Determines whether this instance can delete the row with the specfied account id.
        /// </summary>
        /// <param name="rowNode">The row node.</param>
        /// <returns>
        /// returns true if the row with the given account id can be deleted else false.
        /// </returns>
        /// <exception cref="ArgumentNullException">rowNode; The param cannot be null.</exception>
        public bool CanDeleteRow(AccountTreeNode rowNode)
        {
            // A null row is a caller error and throws, unlike the other checks, which return
            // false.
            if (rowNode == null)
            {
                throw new ArgumentNullException("rowNode");
            }

            // The common gate is checked after the argument so that a null row always throws.
            if (!this.IsSplitEditApplicable())
            {
                return false;
            }

            // A total row, or an unsplit row with no next sibling, counts as not splittable and so
            // cannot be deleted.
            bool isNotSplittableRow = (rowNode.IsTotal || (!rowNode.IsSplit && rowNode.nexSibling == null));
            // A deletable row must be splittable and editable.
            if (!isNotSplittableRow && rowNode.CanEdit)
            {
                // When the row carries a server-supplied delete permission for modeled sheets,
                // that value decides.
                if (rowNode.CanDeleteSplitRowOnModeledSheet.HasValue)
                {
                    return rowNode.CanDeleteSplitRowOnModeledSheet.Value;
                }

                // An editable split row with no explicit permission can be deleted.
                return true;
            }

            // Total rows, lone unsplit rows and rows the user cannot edit end here.
            return false;
        }

        /// <summary>
        /// Determines whether this instance can split the specified row.
        /// </summary>
        /// <param name="rowNode">The row node.</param>
        /// <returns>
        /// returns true if a row can be split else false.
        /// </returns>
        /// <exception cref="ArgumentNullException">rowNode; The param cannot be null.</exception>
        public bool CanSplitRow(AccountTreeNode rowNode)
        {
            // As in CanDeleteRow, a null row throws instead of returning false.
            if (rowNode == null)
            {
                throw new ArgumentNullException("rowNode");
            }

            // Verify using IsSplitEditApplicable
            if (!this.IsSplitEditApplicable() || !ActiveSheet.SheetModel.isSplitable || !ActiveSheet.SheetModel.isEditable)
            {
                // Besides the common gate, the sheet model itself must be both splittable and
                // editable.
                return false;
            }

            // according to old split logic, if no sibling, then cannot split
            // if not split and row label is "Total" or row is equal to totalRow, then cannot split
            // please no longer trust e.IsSplit when dealing with rows that have a single sibling
            // this isn't a documented relation with the rest of the code

            bool isNotSplittableRow = (rowNode.IsTotal || rowNode.name.Trim().Equals(Strings.TotalRowLabel, StringComparison.Ordinal)
                                       || (!rowNode.IsSplit && rowNode.nexSibling == null));

            // Splitting also excludes rows whose trimmed name equals TotalRowLabel, in addition to
            // the tests CanDeleteRow uses, and the row must be editable.
            if (isNotSplittableRow || !rowNode.CanEdit)
            {
                return false;
            }

            // BLiveTableTIC#secureSheetTICmethodHiddenFind only returns split row actions if CanSplitRow is true
            if (this.SessionInformation.IsDacInstance && !rowNode.CanSplitRowOnModeledSheet)
            {
                // In DAC instances the row's own CanSplitRowOnModeledSheet flag must also allow
                // it.
                return false;
            }

            // A row with uncommitted changes in the change list may only be split again when it is
            // a child split. A row with a null acctId skips this test and is allowed.
            bool isSplit = rowNode.acctId != null && this.ActiveSheet.ChangeList.UncommitedRow(rowNode.acctId);
            // For example, an uncommitted row whose ChildSplit is false returns false, while a
            // committed row returns true.
            return !isSplit || rowNode.ChildSplit;
        }

        #endregion

        #region AddRow/DeleteRow/SplitRow

        /// <summary>
        /// Adds a new row corresponding to the account id.
        /// </summary>
        /// <param name="rowNode">The row node.</param>
        /// <returns>
        /// Returns the newly added node.
        /// It may be a nonzero node if the new row was added relative to a nonzero node.
        /// It could be the root node if the new row was added relative to the root node.
        /// </returns>
        public AccountTreeNode AddRow(AccountTreeNode rowNode)
        {
            // With no row given, the node that lookupNode returns for 0 is used as the anchor, and
            // the server call targets its ids.
            if (rowNode == null)
            {
                rowNode = this.ActiveSheet.AccountTree.lookupNode(0);
            }
            
            // When the subclass hook reports a timed-out session, no server call is made and null
            // is returned.
            if (this.CheckSessionTimeoutAndWarn(Strings.cannotAddRowAfterTimeout))
            {
                return null;
            }
            
            // Set inside the ExecuteAction lambda only when the server reports success. It stays
            // null on every other path.
            AccountTreeNode inserted = null;

            // The whole add runs inside ExecuteAction; each return inside the lambda only leaves
            // the lambda, and the method then returns inserted.
            this.SessionInformation.ExecuteAction(() =>
            {
                // Fills _acctId, which is the account the server adds the new row under.
                if (this.setupDriverAndColumnNumbers(rowNode))
                {

                    {
                        // A local alias of ActiveSheet; both names refer to the same sheet in what
                        // follows.
                        ISheet sheet = ActiveSheet;

                        string timeoutSerialId = null;
                        // The server is given the sheet, session, level id and target account id,
                        // and it returns the new row's command and cells.
                        ExcelPlanningResponse result = this.SessionInformation.AdaptiveClient.AddRow(
                            this.ActiveSheet,
                            this.SessionInformation,
                            this.ActiveSheet.LevelId,
                            this._acctId);

                        if (AdaptiveAPI.GetErrorType(timeoutSerialId) == WebServiceErrorType.ModelTimeOut)
                        {
                            this.ActiveSheet.InvalidateModelSerialId();
                            return;
                        }

                        // A null result or a false Success goes to the else branch, which resets
                        // the serial id.
                        if (result?.Success == true)
                        {
                            // One slot per header. Slots for columns with no matching result cell
                            // stay null.
                            GridCell[] dataRow = new GridCell[this.ActiveSheet.SheetModel.header.Count];
                            // Only the first command in the response is used; its arguments give
                            // the new row's code, id, parent ids and label.
                            Command cmd = result.Sheet.FeederResponseJson.Results.Commands.First();

                            // The new node becomes the last child above the total row. A missing
                            // id is stored as an empty string, and the node's xlRow then gives its
                            // worksheet row.
                            inserted = sheet.AccountTree.InsertTreeNodeLastChildAboveTotal(cmd.Arguments.Code, dataRow, cmd.Arguments.Id ?? string.Empty);
                            // The tree is persisted before the worksheet row is inserted and
                            // filled.
                            sheet.PersistAccountTree();
                            int newRow = inserted.xlRow;
                            // The worksheet row is inserted at the new node's position so that the
                            // cell writes below land on it.
                            sheet.InsertRow(newRow);

                            // Collects the column values recorded in the addSplit change for the
                            // new row.
                            Dictionary<string, CellChangeValue> updates = new Dictionary<string, CellChangeValue>();

                            ElvaVio.Planning.Client.ExcelPlanning.Results changeResults =
                                result.Sheet.FeederResponseJson.Results;

                            int count = 0;
                            foreach (Cell c in changeResults.Cells)
                            {
                                string text = c.Value.StringValue;
                                bool splitable = false;

                                // A column that sheetColumns does not know leaves splitable false
                                // for the GridCell built below.
                                if (sheet.SheetModel.sheetColumns.TryGetValue(c.Coordinate.Column, out ColumnItem colItem))
                                {
                                    splitable = colItem.CanSplit;
                                }

                                int index = 0;
                                // A cell whose column id is unknown has no header and is skipped.
                                if (!this.ActiveSheet.SheetModel.sheetColumnsById.TryGetValue(c.Coordinate.Column, out index))
                                {
                                    // Such a cell also adds nothing to dataRow.
                                    continue;
                                }

                                // sheetColumnsById holds an absolute column index, so subtracting
                                // FirstColumn gives the header position. For example, index 5 with
                                // FirstColumn 2 selects header[3].
                                Header visibleColumnHeader = sheet.SheetModel.header[index - this.ActiveSheet.FirstColumn];

                                // GetVisibleColumn returns -1 for a column not shown. Hidden or
                                // unshown columns skip the worksheet write but still fill dataRow
                                // further down.
                                int col = this.ActiveSheet.SheetModel.GetVisibleColumn(visibleColumnHeader.name);
                                if (!visibleColumnHeader.IsHiddenColumn && col != -1)
                                {
                                    // The worksheet column is the visible column plus FirstColumn;
                                    // for example visible column 3 with FirstColumn 2 writes to
                                    // column 5 of the new row.
                                    var excelCell =
                                        this.ActiveSheet.GetPlanningCell(
                                            new CellAddress(newRow, col + this.ActiveSheet.FirstColumn));

                                    // Cells with a ColumnId take the dimension/driver path. Cells
                                    // without one are handled only when their column id contains
                                    // "plan".
                                    if (!string.IsNullOrEmpty(c.Coordinate.ColumnId))
                                    {
                                        if (c.Value.IsBlank)
                                        {
                                            // A blank value clears the worksheet cell and records
                                            // no update.
                                            excelCell.Value = null;
                                        }
                                        else if (sheet.SheetModel.sheetColumns.TryGetValue(c.Coordinate.Column,
                                            out colItem))
                                        {
                                            // For a dimension, a numeric value is treated as a
                                            // value id and the matching code is shown. The text
                                            // kept for dataRow becomes that code, or empty when
                                            // the code is BlankDimensionValue. A non-numeric or
                                            // unknown id leaves the cell unwritten and the text
                                            // raw.
                                            if (colItem is Dimension dimColum)
                                            {
                                                if (int.TryParse(text, out int id))
                                                {
                                                    DimensionValue value = dimColum?.Values?.GetDimensionValueById(id);
                                                    if (value != null)
                                                    {
                                                        excelCell.Value = value.Code;

                                                        // blank always sent as # and legacy clients hate that.
                                                        text = string.Equals(value.Code, Strings.BlankDimensionValue,
                                                            StringComparison.Ordinal)
                                                            ? string.Empty
                                                            : value.Code;
                                                    }
                                                }

                                                // The recorded update holds the raw id string from
                                                // the server, not the displayed code.
                                                if (this.ShouldIncludeDimensionColumn(c.Coordinate.Column))
                                                {
                                                    updates[c.Coordinate.Column] =
                                                        new CellChangeValue(c.Value.StringValue);
                                                }
                                            }
                                            // it's a column colItem
                                            else if (colItem is Driver drv)
                                            {
                                                // Driver values are written to the worksheet exactly
                                                // as the server sent them.
                                                excelCell.Value = c.Value.StringValue;
                                                // Only a percentage-growth driver displayed as a
                                                // percentage gets the percentage format hook.
                                                if (drv.DriverType == DriverType.PercentageGrowth &&
                                                    drv.DisplayAs == DisplayType.Percentage)
                                                {
                                                    this.SetPercentageFormat(excelCell);
                                                }

                                                // Read-only drivers are shown but not sent back as
                                                // changes.
                                                if (!drv.IsReadOnly)
                                                {
                                                    updates[c.Coordinate.Column] =
                                                        new CellChangeValue(c.Value.StringValue);
                                                }
                                            }
                                        }

                                        // Every written cell that has a ColumnId, including
                                        // cleared blanks, goes through the style hook.
                                        this.UpdateStyle(excelCell);
                                    }
                                    else
                                    {
                                        // For cells without a ColumnId, only columns whose id
                                        // contains "plan" are written. All others leave the
                                        // worksheet untouched.
                                        if (c.Coordinate.Column.Contains("plan"))
                                        {
                                            // The value is resolved to an assignable plan name.
                                            // The cell is written and styled only when a name is
                                            // found.
                                            string plan = this.ActiveSheet.GetAssignablePlanName(c.Value.StringValue);
                                            if (!string.IsNullOrEmpty(plan))
                                            {
                                                excelCell.Value = plan;
                                                this.UpdateStyle(excelCell);
                                            }

                                            if (sheet.SheetModel.sheetColumns.TryGetValue(c.Coordinate.Column,
                                                out colItem))
                                            {
                                                // A plan update is recorded only for an
                                                // AssignablePlan column whose value parses as an
                                                // integer.
                                                if (colItem is AssignablePlan && int.TryParse(text, out int id))
                                                {
                                                    updates[c.Coordinate.Column] =
                                                        new CellChangeValue(c.Value.StringValue);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Hidden and unshown columns still fill dataRow here. An index
                                // below FirstColumn gives a negative position and is skipped.
                                int index2 = index - this.ActiveSheet.FirstColumn;
                                if (index2 >= 0)
                                {
                                    // The stored value is text, which holds the dimension code
                                    // where one was resolved, together with the column's split
                                    // flag.
                                    dataRow[index2] = new GridCell(index2, string.Empty, text, string.Empty,
                                        string.Empty, splitable);
                                }

                                count++;
                            }

                            // The command's id keys the change record for the new row.
                            string rowKey = cmd.Arguments.Id;
                            // Records an addSplit change holding the collected updates. The parent
                            // account id is formatted with the invariant culture, and the parent
                            // row id fills both parent fields of RowInfo.
                            this.ActiveSheet.AddChange(rowKey,
                                new RowInfo(cmd.Arguments.ParentAccountId.ToString(CultureInfo.InvariantCulture),
                                    cmd.Arguments.ParentRowId, cmd.Arguments.Id, cmd.Arguments.ParentRowId,
                                    cmd.Arguments.Label, true), new Change(updates, null, null, null, null,
                                    Change.ChangeType.addSplit));

                            //Need to force the label to be a limited indent to prevent the split from expanding too far
                            this.ApplyRowFormatting(newRow);
                            // Leaves the lambda on success, skipping the serial id reset below.
                            return;
                        }
                        else
                        {
                            // Any unsuccessful response resets the serial id to "0", and inserted
                            // stays null.
                            this.ActiveSheet.SerialId = "0";
                        }
                    }
                }
            });

            // Returns null when the session timed out, no id was found, or the server call failed.
            return inserted;
        }

        /// <summary>
        /// Deletes the specified row.
        /// </summary>
        /// <param name="rowNode">The row node.</param>
        public void DeleteRow(AccountTreeNode rowNode)
        {
            this.SessionInformation.ExecuteAction(() =>
            {
                // The worksheet row is read before the tree changes. Every later row removal uses
                // this same index, because rows below move up after each delete.
                int row = rowNode.xlRow;

                // Sets _acctId, _parentAccountId, _accountName and _isSplit for the target row,
                // all of which are used below.
                if (this.setupDriverAndColumnNumbers(rowNode))
                {
                    string timeoutSerialid = null;
                    // Deletes on the server using the sheet's version, serial, instance, sheet and
                    // level ids. The column argument is DummyColumn, with an empty value, true and
                    // 0.0 as the remaining arguments; the timeout serial id comes back as an out
                    // value.
                    AddSplit result = this.SessionInformation.AdaptiveClient.DeleteRow(
                        this.ActiveSheet.VersionId,
                        this.SessionInformation,
                        this.ActiveSheet.SerialId,
                        this.ActiveSheet.InstanceCode,
                        this.ActiveSheet.SheetId,
                        this.ActiveSheet.LevelId,
                        out timeoutSerialid,
                        this._acctId,
                        DummyColumn,
                        string.Empty,
                        true,
                        0.0);

                    // On a model timeout the serial id is invalidated and no local change is made.
                    if (AdaptiveAPI.GetErrorType(timeoutSerialid) == WebServiceErrorType.ModelTimeOut)
                    {
                        this.ActiveSheet.InvalidateModelSerialId();
                        return;
                    }

                    // Only a successful response changes the tree, the worksheet and the change
                    // list.
                    if (result != null && result.success)
                    {
                        // The account id for the delete record stays empty unless the parent id
                        // contains "A" or "S".
                        string accountId = string.Empty;
                        if (this._parentAccountId != null)
                        {
                            // "A" is tested first, so a parent id such as "A17" is used as is. An
                            // "S" id falls back to the sheet's input account with the "A" prefix.
                            if (this._parentAccountId.Contains("A"))
                            {
                                accountId = this._parentAccountId;
                            }
                            else if (this._parentAccountId.Contains("S"))
                            {
                                accountId = "A" + this.ActiveSheet.SheetModel.InputAccountId;
                            }
                        }

                        string rowKey = this._acctId;
                        Dictionary<string, CellChangeValue> updates = new Dictionary<string, CellChangeValue>();
                        // The descendants are gathered before the node is removed from the tree,
                        // so that their rows and changes can be cleared below.
                        List<AccountTreeNode> childRows = this.ActiveSheet.AccountTree.descendantsInOrder(
                            this._acctId);
                        AccountTreeNode deletedAccountRow =
                            this.ActiveSheet.AccountTree.lookupNodeByAid(this._acctId);
                        // deleteNode returns the removed node's parent, or null.
                        var parent = this.ActiveSheet.AccountTree.deleteNode(deletedAccountRow);
                        // The parent counts as formerly split when it exists, is not the head, and
                        // has no children left. Removing the last split under a parent gives true.
                        bool wasParentSplit = parent != null && parent.FirstChild == null && !parent.head;
                        // The split helper is created for the deleted row's position before any
                        // worksheet row is removed.
                        RowSplitHelper rowSplitHelper =
                            this.ActiveSheet.GetRowSplitHelper(deletedAccountRow.xlRow, wasParentSplit);
                        // Removes the deleted row itself from the worksheet.
                        this.ActiveSheet.DeleteRow(row);

                        // Each descendant's pending changes are dropped and one more row is
                        // removed at the same index. For example, a row at 10 with two descendants
                        // gives three deletions at row 10.
                        childRows.ForEach(n =>
                        {
                            this.ActiveSheet.ChangeList.DeleteRowChanges(n.acctId);
                            this.ActiveSheet.DeleteRow(row);
                        });

                        // A parent left with no splits gets back its own edit flag, copies the
                        // deleted row's permissions and is reprocessed as an ordinary row.
                        if (wasParentSplit)
                        {
                            parent.restoreCanEditAttribute();
                            parent.clonePermissionsFrom(deletedAccountRow);
                            this.ActiveSheet.PostProcessRow(parent);
                        }

                        // The tree is persisted after all nodes and rows are gone.
                        this.ActiveSheet.PersistAccountTree();

                        //AC-8361 - coalsce changelog entries on addRow, splitRow, deleteRow
                        if (!this.ActiveSheet.ChangeList.DeleteRowIfUncommitted(rowKey))
                        {
                            // When the deleted row was still uncommitted, DeleteRowIfUncommitted
                            // removes it and no delete is recorded, so an add followed by a delete
                            // cancels out. Otherwise its earlier changes are cleared and one
                            // deleteSplit change takes their place.
                            this.ActiveSheet.ChangeList.DeleteRowChanges(rowKey);
                            this.ActiveSheet.AddChange(rowKey,
                                new RowInfo(this.ActiveSheet.LevelId, accountId, rowKey, accountId,
                                    this._accountName, this._isSplit),
                                new Change(null, null, null, null, null, Change.ChangeType.deleteSplit));
                        }

                        // The server may return recalculated cells for the remaining rows.
                        if (result.Results != null)
                        {
                            // First pass: all qualifying result cells, from any row, are gathered
                            // into updates by column id.
                            result.Results.cells.ForEach(c =>
                            {
                                this.concatenateDriverAndDims(updates, c);
                            });

                            //Associated deletion cell changes to the row
                            result.Results.cells.ForEach(c =>
                            {
                                // Second pass: each result cell is tied to the tree node of its
                                // row id.
                                string rowid = c.Coordinate.Row;
                                AccountTreeNode node =
                                    this.ActiveSheet.AccountTree.lookupNodeByAid(rowid);
                                // Change records are made only for split rows that have a parent,
                                // and only when the deleted row's parent now has no children.
                                // Every cell still reaches UpdateCellValue at the end.
                                if (node != null && node.IsSplit && node.parent != null && parent.FirstChild == null)
                                {
                                    // The column id is mapped to its name so that the matching
                                    // header can be found.
                                    if (this.ActiveSheet.SheetModel.colIdToName.TryGetValue(c.Coordinate.Column,
                                        out string cusColumn))
                                    {
                                        Header header =
                                            this.ActiveSheet.SheetModel.header.Find(x => x.name == cusColumn);
                                        int index = -1;
                                        // Cells default to modeled-cell changes. Time rollup
                                        // headers, and columns missing from sheetColumnsById, are
                                        // skipped.
                                        Change.ChangeType type = Change.ChangeType.modeledCell;
                                        if (header != null && header.type != Header.ColType.timeRollup &&
                                            this.ActiveSheet.SheetModel.sheetColumnsById.TryGetValue(
                                                c.Coordinate.Column, out index))
                                        {
                                            // Grid cell headers switch the cell to a per-column
                                            // grid change.
                                            if (header.type == Header.ColType.gridCell)
                                            {
                                                type = Change.ChangeType.gridCell;
                                            }

                                            Change existingChange;
                                            if (type == Change.ChangeType.modeledCell)
                                            {
                                                // Looks up the existing modeled-cell change for this
                                                // row.
                                                existingChange =
                                                    this.ActiveSheet.ChangeList.findModeledCellChange(
                                                        rowid);
                                                // With no existing change, a new one carrying the
                                                // whole updates map is added for the row. Its
                                                // RowInfo uses the input account and the first
                                                // command's label.
                                                if (existingChange == null &&
                                                    updates.Count > 0) // won't have a change on new split
                                                {
                                                    existingChange = new Change(updates, null, null,
                                                        null, null, type);
                                                    this.ActiveSheet.AddChange(rowid, new RowInfo(
                                                            this.ActiveSheet.LevelId,
                                                            "A" + this.ActiveSheet.SheetModel.InputAccountId,
                                                            rowid,
                                                            "A" +
                                                            this.ActiveSheet.SheetModel.InputAccountId,
                                                            result.Results.command[0].args.label, true),
                                                        existingChange);
                                                }
                                                else if (existingChange != null &&
                                                         ShouldIncludeCellUpdate(c))
                                                {
                                                    // With an existing change, only this cell's column
                                                    // is updated, and only if ShouldIncludeCellUpdate
                                                    // accepts it.
                                                    this.ActiveSheet.UpdateChange(existingChange,
                                                        new ColumnId(c.Coordinate.Column),
                                                        new CellChangeValue(c.Value.StringValue), type);
                                                }
                                            }
                                            else if (type == Change.ChangeType.gridCell)
                                            {
                                                // Grid cells are tracked per row and column, so the
                                                // lookup includes the column id.
                                                var columnId = new ColumnId(c.Coordinate.Column);
                                                existingChange = this.ActiveSheet.ChangeList.FindChange(rowid,
                                                    type, columnId);
                                                if (existingChange != null)
                                                {
                                                    // An existing change for this row and column simply
                                                    // takes the new value.
                                                    this.ActiveSheet.UpdateChange(existingChange, columnId,
                                                        new CellChangeValue(c.Value.StringValue),
                                                        Change.ChangeType.gridCell);
                                                }
                                                else
                                                {
                                                    // Otherwise a new grid change is created holding the
                                                    // value and column id, under a RowInfo built like
                                                    // the modeled-cell one.
                                                    existingChange = new Change(null, c.Value.StringValue,
                                                        null, columnId, null, type);
                                                    string account = "A" + this.ActiveSheet.SheetModel.InputAccountId;
                                                    this.ActiveSheet.AddChange(rowid, new RowInfo(
                                                            this.ActiveSheet.LevelId, account, rowid,
                                                            account,
                                                            result.Results.command[0].args.label,
                                                            true), existingChange);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Every result cell reaches the refresh hook, whether or not a
                                // change record was made for it.
                                this.UpdateCellValue(c);
                            });
                        }

                        // The split helper refreshes the parent's row, using the helper built
                        // before the rows were removed.
                        if (parent != null)
                        {
                            // mark the row as split
                            rowSplitHelper.UpdateRow(parent.xlRow);
                        }

                        // Listeners are told the sheet changed only after a successful delete.
                        this.SessionInformation.NotifySheetChanged();
                    }
                    else
                    {
                        // A failed delete is logged and the serial id is reset to "0".
                        Logger.WriteVerbose("Sheet timeout encountered in method DeleteRow");
                        this.ActiveSheet.SerialId = "0";
                    }
                }
            });
        }

        /// <summary>
        /// Updates the cell value.
        /// </summary>
        /// <param name="cell">The cell.</param>
        protected virtual void UpdateCellValue(Cell cell)
        {
            // implement in parent classes
        }

        /// <summary>
        /// Creates SheetBeans.GridCell[] array having parent cell values except for "label only"
        /// </summary>
        /// <param name="parent">Parent node to copy information from</param>
        private static GridCell[] getDataRowFromResultsForSplit(AccountTreeNode parent)
        {
            // counter follows the source positions, so null source cells stay null at the same
            // index in the copy.
            int counter = 0;
            AccountTreeNode copyFromNode = parent;
            // When the parent already has splits, the first split is the template; otherwise the
            // parent itself is.
            if (parent.FirstChild != null)
            {
                copyFromNode = parent.FirstChild;
            }

            // The copy has the same length as the template row.
            GridCell[] dataRow = new GridCell[copyFromNode.dataRow.Length];

            foreach (GridCell gridCell in copyFromNode.dataRow)
            {
                if (gridCell != null)
                {
                    // Keeps each cell's index, flags and split flag but blanks its strings, so the
                    // new split starts empty.
                    dataRow[counter] = new GridCell(gridCell.Index, gridCell.flags, string.Empty,
                        string.Empty, string.Empty, gridCell.splitable);
                }

                counter++;
            }

            // The returned array is new; no source GridCell is shared.
            return dataRow;
        }

        /// <summary>
        /// Spits the specified row.
        /// </summary>
        /// <param name="rowNode">The row node.</param>
        /// <returns>The split account node.</returns>
        public AccountTreeNode SplitRow(AccountTreeNode rowNode)
        {
            // Stays null unless the server split succeeds and the new node is inserted.
            AccountTreeNode insertedRow = null;
            // Holds the new row's worksheet index once it is known.
            int tempInsertedRowIndex = -1;
            // When the subclass hook reports a timed-out session, no server call is made and null
            // is returned.
            if (this.CheckSessionTimeoutAndWarn(Strings.cannotSplitRowAfterTimeout))
            {
                return insertedRow;
            }

            this.SessionInformation.ExecuteAction(() =>
            {
                // The worksheet row is read before anything is inserted and is later used to find
                // the row node again.
                int row = rowNode.xlRow;
                if (this.setupDriverAndColumnNumbers(rowNode))
                {
                    string timeoutSerialId = null;
                    // Splits on the server, passing the selected cell's value and a flag that is
                    // true when that value is empty. The column argument is DummyColumn and the
                    // amount is 0.0.
                    SplitRow result = this.SessionInformation.AdaptiveClient.SplitRows(
                        this.ActiveSheet.VersionId,
                        this.SessionInformation,
                        this.ActiveSheet.SerialId,
                        this.ActiveSheet.InstanceCode,
                        this.ActiveSheet.SheetId,
                        this.ActiveSheet.LevelId,
                        out timeoutSerialId,
                        this._acctId,
                        DummyColumn,
                        this.ActiveSheet.SelectedCellValue,
                        string.IsNullOrEmpty(this.ActiveSheet.SelectedCellValue),
                        0.0);

                    // On a model timeout the serial id is invalidated and no local change is made.
                    if (AdaptiveAPI.GetErrorType(timeoutSerialId) == WebServiceErrorType.ModelTimeOut)
                    {
                        this.ActiveSheet.InvalidateModelSerialId();
                        return;
                    }

                    AccountTreeNode copyDataRowFromNode = null;
                    if (result != null && result.success)
                    {
                        // The node named by the first command's parentRowId provides the template
                        // data row.
                        copyDataRowFromNode =
                            this.ActiveSheet.AccountTree.lookupNodeByAid(result.Results.command[0].args.parentRowId);
                        if (this.ActiveSheet.ChangeList.UncommitedRow(copyDataRowFromNode.acctId))
                        {
                            // When that node has uncommitted changes, nothing local is done and
                            // null is returned.
                            return;
                        }

                        // Gives the new split a blank data row shaped like its template.
                        GridCell[] dataRow = ModelSheetController.getDataRowFromResultsForSplit(copyDataRowFromNode);

                        // The node is looked up again from the worksheet row captured before the
                        // call.
                        AccountTreeNode rowNode1 = this.ActiveSheet.xlRowToAcctRow(row);
                        SplitRow.PlanningCommand cmd = result.Results.command[0];
                        // The split is placed under the row itself when it already has children or
                        // its parent is the head. Otherwise it goes under the row's parent, so
                        // splitting a split row adds a sibling.
                        AccountTreeNode rowNodeToBeSplit =
                            rowNode1.FirstChild != null || rowNode1.parent.head ? rowNode1 : rowNode1.parent;
                        // The new node becomes the last child, carrying the command's code, id (an
                        // empty string when missing) and its split/delete permissions.
                        insertedRow = this.ActiveSheet.AccountTree.InsertTreeNodeLastChild(rowNodeToBeSplit, cmd.args.code, dataRow, cmd.args.id ?? string.Empty, cmd.args.CanSplitRow, cmd.args.CanDeleteSplit);
                        tempInsertedRowIndex = insertedRow.xlRow;
                        // The split helper is created for the row just above the new one, before
                        // the worksheet row is inserted.
                        RowSplitHelper rowSplitHelper =
                            this.ActiveSheet.GetRowSplitHelper(tempInsertedRowIndex - 1, true);
                        // Inserts the worksheet row at the new node's position.
                        this.ActiveSheet.InsertRow(tempInsertedRowIndex);

                        //make sure we sure the label for the remaining row after split
                        if (this.ActiveSheet.ChangeList.UncommitedRow(copyDataRowFromNode.acctId))
                        {
                            // Rows with uncommitted parent changes get the subclass label
                            // formatting.
                            this.ApplyRowFormatting(tempInsertedRowIndex);
                        }
                        else
                        {
                            // Otherwise the new row goes through the sheet's normal row
                            // post-processing.
                            this.ActiveSheet.PostProcessRow(insertedRow);
                        }

                        // When the template node has exactly one child, which happens on a first
                        // split, the parent row is reprocessed as well.
                        if (copyDataRowFromNode != null && copyDataRowFromNode.FirstChild.nexSibling == null)
                        {
                            this.ActiveSheet.PostProcessRow(copyDataRowFromNode);
                        }

                        // The tree is persisted here and again at the end, after the cell writes.
                        this.ActiveSheet.PersistAccountTree();
                        // The new row's id keys both its change record and the updates filter
                        // below.
                        string rowKey = result.Results.command[0].args.id;
                        Dictionary<string, CellChangeValue> updates = new Dictionary<string, CellChangeValue>();

                        // putting dims and driver updates inside changeList
                        foreach (Cell cell in result.Results.cells.Where(c => c.Coordinate.Row.Equals(rowKey, StringComparison.Ordinal)))
                        {
                            // Only result cells for the new row (ordinal match on row id) feed the
                            // split change.
                            this.concatenateDriverAndDims(updates, cell);
                        }

                        // The split change starts with these dimension and driver updates. Grid
                        // cell values are added to chg in the loop below.
                        Change chg = new Change(updates, null, null, null, null, Change.ChangeType.splitRow);
                        // RowInfo uses the command's pid formatted with the invariant culture, the
                        // input account with its "A" prefix, and the command's id, parent row id
                        // and label.
                        this.ActiveSheet.AddChange(rowKey,
                            new RowInfo(result.Results.command[0].args.pid.ToString(CultureInfo.InvariantCulture), "A" + this.ActiveSheet.SheetModel.InputAccountId,
                                result.Results.command[0].args.id,
                                result.Results.command[0].args.parentRowId, result.Results.command[0].args.label,
                                true), chg);

                        // Second pass over every result cell, to fill dataRow, the worksheet and
                        // chg.
                        if (result.Results != null)
                        {
                            result.Results.cells.ForEach(c =>
                            {
                                AccountTreeNode node = null;
                                string cusColumn = null;
                                Header header;
                                int index = 0;
                                int headerIndex;

                                string rowid = c.Coordinate.Row;
                                node = this.ActiveSheet.AccountTree.lookupNodeByAid(rowid);
                                if (node == null)
                                {
                                    // Cells whose row id has no tree node are ignored.
                                    return;
                                }
                                // A column id with no known name leaves cusColumn null, and the
                                // header search below then looks for a null name.
                                this.ActiveSheet.SheetModel.colIdToName.TryGetValue(c.Coordinate.Column,
                                    out cusColumn);

                                header = this.ActiveSheet.SheetModel.header.Find(x => x.name == cusColumn);

                                // For a visible header, index becomes its worksheet column
                                // (visible position plus FirstColumn). A hidden header leaves
                                // index at 0.
                                if (header != null)
                                {
                                    if (!header.IsHiddenColumn)
                                    {
                                        index = this.ActiveSheet.SheetModel.GetVisibleColumn(header.name);
                                        index += this.ActiveSheet.FirstColumn;
                                    }

                                    // headerIndex is the header's position in the header list and
                                    // is later used to address dataRow.
                                    headerIndex = this.ActiveSheet.SheetModel.header.IndexOf(header);
                                }
                                else
                                {
                                    //Only For NON_LEAF_STRATUM_LEVEL....
                                    if (this.ActiveSheet.SheetModel.IsLeafStratumLevel(cusColumn))
                                    {
                                        // Without a header, a cell is added to the split change as
                                        // a grid cell only when IsLeafStratumLevel is true for its
                                        // column name. Nothing is written to the worksheet.
                                        this.ActiveSheet.UpdateChange(chg, new ColumnId(c.Coordinate.Column),
                                            new CellChangeValue(c.Value.StringValue), Change.ChangeType.gridCell);
                                    }
                                    return;
                                }


                                // Grid and time rollup headers are candidates for grid cell
                                // changes.
                                if (header.type == Header.ColType.gridCell ||
                                    header.type == Header.ColType.timeRollup)
                                {
                                    // To avoid date cells from being included in the change spoocol
                                    if (this.ActiveSheet.GetGridCellHeader(index).type ==
                                        Header.ColType.gridCell)
                                    {
                                        // Added to chg only when the worksheet header at that
                                        // column is a true grid cell.
                                        this.ActiveSheet.UpdateChange(chg, new ColumnId(c.Coordinate.Column),
                                            new CellChangeValue(c.Value.StringValue), Change.ChangeType.gridCell);
                                    }
                                }

                                // For example, headerIndex 6 with FirstColumn 2 writes the raw
                                // value into dataRow slot 4.
                                if (headerIndex > 0)
                                {
                                    dataRow[headerIndex - this.ActiveSheet.FirstColumn].value =
                                        c.Value.StringValue;
                                }

                                // Hidden columns have no worksheet cell, so every write below
                                // checks excelCell for null.
                                PlanningCell excelCell = header.IsHiddenColumn
                                    ? null
                                    : this.ActiveSheet.GetPlanningCell(
                                        new CellAddress(node.xlRow, index));

                                if (c.Value.IsBlank)
                                {
                                    if (excelCell != null)
                                    {
                                        // A blank value clears the visible cell. dataRow keeps the
                                        // value set above.
                                        excelCell.Value = null;
                                    }
                                }
                                else
                                {
                                    // Non-blank dimension and driver values get display handling.
                                    if (this.ActiveSheet.SheetModel.dimsAndDrivers.TryGetValue(
                                        c.Coordinate.Column,
                                        out ColumnItem column))
                                    {
                                        if (header.type == Header.ColType.dimension)
                                        {
                                            if (column is Dimension dim)
                                            {
                                                // The value is read as a dimension value id and
                                                // resolved to a DimensionValue.
                                                int id = ParsingHelper.Parse<int>(c.Value.StringValue);
                                                DimensionValue value = dim.Values.GetDimensionValueById(id);

                                                // The code is shown unless the value is unknown, or
                                                // the id is zero or negative while the dimension can
                                                // split or the sheet is not Modeled. For example, id
                                                // 0 on a splittable dimension is not written, while
                                                // id 5 with a known value is.
                                                if (!(id <= 0 &&
                                                    (dim.CanSplit ||
                                                     this.ActiveSheet.PlanningSheetType !=
                                                     ElvaVio.OfficeConnect.Planning.Sheets.
                                                         APSheetType.Modeled) || value == null))
                                                {
                                                    if (excelCell != null)
                                                    {
                                                        // In worksheet column 1 the code is shown with five
                                                        // leading spaces.
                                                        excelCell.Value = (index == 1 ? "     " : "") + value.Code;
                                                    }

                                                    // dataRow holds the code, or empty when the code is
                                                    // BlankDimensionValue.
                                                    if (headerIndex > 0)
                                                    {
                                                        dataRow[headerIndex - this.ActiveSheet.FirstColumn]
                                                                .value =
                                                            string.Equals(value.Code, Strings.BlankDimensionValue,
                                                                StringComparison.Ordinal)
                                                                ? string.Empty
                                                                : value.Code;
                                                    }
                                                }
                                            }
                                        }
                                        else if (header.type == Header.ColType.driver && excelCell != null)
                                        {
                                            // Driver values get the same five-space padding in
                                            // worksheet column 1.
                                            excelCell.Value = (index == 1 ? "     " : "") + c.Value.StringValue;
                                            Driver drv = column as Driver;

                                            if (drv != null)
                                            {
                                                if (drv.DriverType == DriverType.PercentageGrowth &&
                                                    drv.DisplayAs == DisplayType.Percentage)
                                                {
                                                    // Percentage-growth drivers shown as percentages are
                                                    // formatted through the hook.
                                                    this.SetPercentageFormat(excelCell);
                                                }
                                            }
                                        }
                                    }

                                    if (excelCell != null)
                                    {
                                        // For grid, time rollup, initial value and initial balance
                                        // columns, the raw value then overwrites anything written
                                        // above.
                                        switch (this.ActiveSheet.GetGridCellHeader(index).type)
                                        {
                                            case Header.ColType.gridCell:
                                            case Header.ColType.timeRollup:
                                            case Header.ColType.initialValue:
                                            case Header.ColType.initialBalance:
                                                excelCell.Value = c.Value.StringValue;
                                                break;
                                        }
                                    }

                                    if (header.type == Header.ColType.staticLabel &&
                                        c.Coordinate.Column == "plan")
                                    {
                                        // The plan value is resolved to a display name. A missing
                                        // or blank name shows an empty cell, and column 1 adds the
                                        // same padding.
                                        string plan = this.ActiveSheet.GetAssignablePlanName(c.Value.StringValue);
                                        if (excelCell != null)
                                        {
                                            excelCell.Value = string.IsNullOrWhiteSpace(plan)
                                                ? string.Empty
                                                : (index == 1 ? "     " : string.Empty) + plan;
                                        }

                                        // The resolved name is stored on the new node for any
                                        // row's plan cell in the response.
                                        insertedRow.PlanName = plan;
                                        RowChanges currentChange =
                                            this.ActiveSheet.ChangeList.FindRow(rowKey);
                                        if (currentChange != null)
                                        {
                                            // The split change record keeps the raw plan value,
                                            // not the display name.
                                            currentChange.RowInfo.Plan = c.Value.StringValue;
                                        }
                                    }
                                }

                                if (!header.IsHiddenColumn)
                                {
                                    // Every visible cell processed here goes through the style
                                    // hook, even when no value was written.
                                    this.UpdateStyle(excelCell);
                                }
                            });
                        }

                        // The split helper refreshes the new row, which was captured before the
                        // worksheet insert.
                        rowSplitHelper.UpdateRow(tempInsertedRowIndex);

                        // Listeners are notified only after a successful split.
                        this.SessionInformation.NotifySheetChanged();
                        this.ActiveSheet.PersistAccountTree(); // WD-292020 - Planning : User not able to delete the expanded split row line item.
                    }
                    else
                    {
                        // A failed split is logged and the serial id is reset to "0".
                        Logger.WriteVerbose("Sheet timeout encountered in method SplitRow");
                        this.ActiveSheet.SerialId = "0";
                    }
                }
            });

            // Returns null on timeout, missing id, server failure or uncommitted template, and the
            // new node otherwise.
            return insertedRow;
        }

        /// <summary>
        /// Updates the style.
        /// </summary>
        /// <param name="planningCell">The planning cell.</param>
        protected virtual void UpdateStyle(PlanningCell planningCell)
        {
            //needs to be implemented by the parent classes
        }

        /// <summary>
        /// Sets the percentage format.
        /// </summary>
        /// <param name="planningCell">The planning cell.</param>
        protected virtual void SetPercentageFormat(PlanningCell planningCell)
        {
            //needs to be implemented by the parent classes
        }

        #endregion

        #endregion

        #endregion
    }
}
