using Application = Microsoft.Office.Interop.Excel.Application;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Planning.Sheets;
using static ElvaVio.OfficeConnect.Planning.Sheets.Change;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.Planning.Client.ExcelPlanning;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Controller that reacts to changes in a worksheet.
    /// This takes all cells that have been changed and filters and organizes
    /// them into good changes and bad changes.  The current active sheet model
    /// will reject or accept the changes and will then be formatted accordingly
    /// before the next recalc.
    ///
    /// Changes have two stages in the WelteBex world:
    ///   A change event is fired when the user changes a cell that we consider
    ///   'good' from our point of view.  The WorksheetChangeController will
    ///   thereafter issue a function call into the web-service in order to
    ///   verify this change, at which point the Sheet model will be updated
    ///   with the 'blessed' change.
    ///
    ///   * We have to be smart about how we determine which cells were changed
    ///   and whether or not these cells can be 'bad'.
    ///
    ///   * Update - in the past you could change anything in a worksheet and
    ///   WelteBex will tell you in any cells you changed bad and return it
    ///   to you normal value on the next recalc.  In recent version of excel
    ///   how you make a change to a worksheet is important filters, range
    ///   tricks and style changes may not trigger change events in the expected
    ///   way making change detection more complicated.
    /// </summary>
    internal class WorksheetChangeController : SheetChangeController
    {

        /// The reference to the COM application.
        private readonly Application Application = null;

        /// The reference to the current active sheet (in the starting assumption there is only on worksheet)
        private readonly AdaptiveSheet adaptiveSheet = null;

        /// The reference to the ThisAddin - there should only ever be one of these.
        private readonly ThisAddIn thisAddIn;

        /// Creates the class.
        public WorksheetChangeController( ThisAddIn thisAddIn, AdaptiveSheet activeSheet)
            : base(thisAddIn, activeSheet)
        {
            this.thisAddIn = thisAddIn;
            this.adaptiveSheet = activeSheet;
            Application = thisAddIn.Application;
        }

        //Selecting a particular row or column and doing operations cause the change events to happen
        //in our ecosystem for range selection dots need to be connected with each other not with commas
        //a merged cell with be the actual top left corner.
        //If you use control to pick one element from another selection then it will be an area off its own
        //There is no way to avoid getting this event for every selection - you need to detect it and act accoridingly

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Splitting the function up would make it less easy to read.")]
        private bool checkEdgeCasesInvolvingRowsColumns(Range Target)
        {
            var ws = Target.Worksheet;

            var result = false;
            // The loop stops at the first area that flags a problem, so later areas are never
            // examined once result is true.
            for (var iArea = 1; iArea <= Target.Areas.Count && !result; ++iArea)
            {
                // Each cell in each area has to be examined.
                Range area = Target.Areas[iArea];
                // An area as wide as the sheet is a whole-row selection, such as one produced by
                // hiding, unhiding or filtering rows.
                if (area.Columns.Count == ws.Columns.Count)
                {
                    // If the header name no longer resolves to a range, the header rows themselves
                    // are gone, so the edit is treated as bad rather than guessed at.
                    if (ExcelAddinUtilities.nameIsInvalidRef(ws, "AdaptiveHeaderRange"))
                    {
                        // in this case the entire worksheet must have been hidden or filtered for this to
                        // happen.  the plugin doesn't have enough info to tell the difference so just bail.
                        // true forces it to be a bad change.
                        result = true;
                    }
                    else if (area.Row < adaptiveSheet.FirstDataRow + adaptiveSheet.dataRows)
                    {
                        // probably do not restore header values that
                        // where changed by unhiding / unmerging rows / unfiltering.
                        result = true;
                    }
                }
                else if (area.Rows.Count == ws.Rows.Count)
                {
                    // sheet must exist if we're here
                    if (adaptiveSheet?.SheetModel?.header != null && area.Column <= adaptiveSheet.SheetModel.VisibleHeaderCount)
                    {
                        // because we have the account rows in here.
                        result = true;
                    }
                }
            }
            // True means the whole change is rejected and undone by the caller; false lets the
            // per-cell checks decide.
            return result;
        }

        /// Returns the list of changes to worksheet
        /// partitioned into bad changes
        private List<ExcelPlanningCell> findBadChanges(Range target, List<ExcelPlanningCell> goodChanges, bool warn = false)
        {
            // Cells that pass every check are appended to the caller's goodChanges list, so the
            // return value and that list split the visited cells between them. Cells outside the
            // data range that are not member values go to neither list.
            var badChanges = new List<ExcelPlanningCell>();

            Worksheet sheet = target.Worksheet;
            Range values = ExcelAddinUtilities.GetAdaptiveDataRangeWithAccounts( sheet);
            Range headers = ExcelAddinUtilities.GetAdaptiveHeaderRange( sheet);
            Range data = ExcelAddinUtilities.GetAdaptiveDataRange( sheet);

            // Nothing protected at all.  Unlikely to happen but easy to be clear.
            if (Application.Intersect(values, target, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value) == null
                && Application.Intersect(headers, target, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value) == null)
            {
                // No part of the target touches the protected or header areas, so nothing is bad.
                // goodChanges is left untouched as well, which means edits entirely outside these
                // ranges are never sent on.
                return badChanges;
            }

            // The callback returns true to stop the walk early. Every branch that adds a bad cell
            // without a warning returns true right away, so a single such cell ends the scan.
            ExcelAddinUtilities.rangeForEach(target, (r, c, cell) =>
                {
                    var pcell = new ExcelPlanningCell(cell);

                    // 1) Changes in the header section are illegal.  bail immediately
                    // if this condition is satisfied.
                    if (Application.Intersect(headers, cell, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                        Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                        Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                        Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                        Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value) != null
                         || !ActiveSheet.SheetModel.isEditable)
                    {
                        badChanges.Add(pcell);
                        return true;
                    }

                    // 2) Changes outside the adaptive range.  don't try and do anything with these just continue.
                    if (Application.Intersect(data, cell, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                        Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                        Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                        Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                        Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value) == null)
                    {
                        // 3) Changes to members in the member sheets.  this may be less strict than 2 but I don't
                        // know what it takes to make a member 'readonly'.
                        if (
                            ActiveSheet.PlanningSheetType == APSheetType.MemberSheet
                              && Application.Intersect(
                                values,
                                cell,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value,
                                Missing.Value)
                              != null)
                        {
                            badChanges.Add(pcell);
                            return true;
                        }
                        return false;
                    }

                    // 2) Normal case go through and try to make changes to cells that are modified or new.
                    if (ActiveSheet.IsCellReadOnly(
                        pcell.CellAddress))
                    {
                        badChanges.Add(pcell);
                        if (warn)
                        {
                            // The warning names dimension changes separately, because a sheet
                            // whose dimensions changed is protected as a whole.
                            Utilities.standardWarningMsg(
                                !ActiveSheet.DimensionsChanged
                                    ? Strings.FunctionNotAllowedMessage
                                    : Strings.SheetProtectedDueToDimensionsChanged);
                        }
                    }
                    else if (pcell.invFormula)
                    {
                        badChanges.Add(pcell);
                        if (warn)
                        {
                            Utilities.standardWarningMsg(Strings.InvalidFormulasNotPermitted);
                        }
                    }
                    else if (!adaptiveSheet.ValidatePlanningData(pcell, warn))
                    {
                        badChanges.Add(pcell);
                    }
                    else
                    {
                        goodChanges.Add(pcell);
                    }

                    // stop once 50 bad changes have been collected.
                    return badChanges.Count >= 50;
                });
            return badChanges;
        }





        /// Undo the bad changes in the spreadsheet.
        ///
        /// This is a bit tricky since there hasn't been any parsing of the cells that are bad.
        /// The cells if they have merged regions or are part of a rectangular selection may or
        /// may not include bad cells.  So go through the list of cells and re-evaluate which
        /// cells were changed.   Since there may be an ordering and front/back problem restore
        /// the bad changes to be previous contents.  Notably if the top-left corner is part of
        /// the merged or rectangular selection then it will be bad rather than the first list
        /// cell by the enumeration.

        [SuppressMessage("Microsoft.Practices.ReSharper", "CoVariantArrayConversion")]
        private void tryUndo(IEnumerable<ExcelPlanningCell> goods, IEnumerable<ExcelPlanningCell> bads)
        {
            //Make sure undos are not interrupted
            try
            {
                // Excel's own undo reverts the whole user action, both good and bad cells. The
                // manual path below only runs when that call throws.
                Application.Undo();
            }
            catch (COMException e)
            {
                Logger.LogException(e);

                // Undo corruption can happen sometimes
                // which means that internal representation
                // and spreadsheet get out of synch.
                // Therefore, we do the undo manually.
                // Possible error scenario here : paste with an undo (in the normal
                // way of doing undos).
                string dummy = null;
                // Both lists are restored because the Excel undo that failed would have reverted
                // every cell. The rollup message is discarded here.
                undoChanges(bads, out dummy);
                undoChanges(goods, out dummy);
            }

        }

        /// <summary>
        /// Writes each cell's model value back and reapplies its style. errMsg keeps only the first
        /// rollup message found. Rollup cells get their style reset but not their value.
        /// </summary>
        private void undoChanges(IEnumerable<ExcelPlanningCell> undos, out string errMsg)
        {
            errMsg = null;
            AccountTreeNode acctNode = null;
            var ar = ExcelAddinUtilities.GetAdaptiveDataRange(
                    adaptiveSheet.m_Sheet);

            foreach (ExcelPlanningCell change in undos)
            {
                Range r = Application.Intersect(ar, change.cell, Missing.Value, Missing.Value, Missing.Value,
                                                Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                                Missing.Value, Missing.Value, Missing.Value,
                                                Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                                Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                                Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                                Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                                Missing.Value, Missing.Value);
                // This returns instead of skipping, so the first cell outside the data range
                // leaves every later cell in the list unrestored.
                if (r == null)
                {
                    return;
                }
                var gridCell = ActiveSheet.GetGridCell(
                    change.CellAddress,
                    out acctNode);
                if (gridCell != null && !gridCell.isRollup)
                {
                    change.Value = gridCell.value;
                }
                else if (gridCell != null && errMsg == null)
                {
                    errMsg = "Rollup value cannot be restored. Please refresh/submit sheet.";
                }
                // The style is applied even when gridCell is null, so cells with no model entry
                // still get their formatting reset.
                Styles styles = Styles.GetStyle(
                    ActiveSheet,
                    gridCell,
                    acctNode,
                    ActiveSheet.PlanningSheetType);
                Styles.ApplyStyle(change.cell, styles);
            }
        }





        /// The Worksheet on change event can spuriously get fired based on open cells.
        /// in which case the bad change restored the original value back (open cells
        /// may be changed by users)
        private bool CheckForSpuriousChangeEvent(Range target)
        {
            var ret = false;
            // Only single-cell edits can count as spurious. Multi-cell targets always go through
            // the full classification.
            if (target.Count == 1)
            {
                AccountTreeNode acctNode;
                var pcell = new ExcelPlanningCell(target);
                var gridCell = ActiveSheet.GetGridCell(
                    pcell.CellAddress,
                    out acctNode);
                var gridValue = (target.Value ?? string.Empty).ToString().Trim();
                if(acctNode != null && gridCell != null)
                {
                    // While the dimension dialog is open, the event counts as spurious only if the
                    // user picked nothing. Otherwise it is spurious when the typed value equals
                    // the model value, with blank and whitespace treated as equal.
                    ret = Environment.DimensionDialogShown ?
                            !Environment.SelectedDimensionValueId.HasValue : // dimension dialog is shown but user didn't select element we will fallback to caller
                            (gridCell.value == gridValue || (string.IsNullOrWhiteSpace(gridValue) && string.IsNullOrWhiteSpace(gridCell.value)));

                    var col = target.Column;

                    var colId = ActiveSheet.GetColumnId(col);
                    //Not all cells in selection might have been changed. Proceed only if this cell has real change, because
                    //we might end up overwriting or deleting some other existing change at this cell
                    ChangeType type;
                    if (ActiveSheet.PlanningSheetType == APSheetType.LinearModel
                            || ActiveSheet.PlanningSheetType == APSheetType.CollectionSheet)
                    {
                        var coltype = ActiveSheet.SheetModel.header[gridCell.Index].type;
                        // Non-input columns count as value changes only when the header list is
                        // longer than the headers count. This affects which change type is looked
                        // up below.
                        if (ActiveSheet.SheetModel.header.Count > ActiveSheet.SheetModel.headers && coltype != SheetBeans.Header.ColType.input)
                        {
                            type = ChangeType.ValueChange;
                        }
                        else
                        {
                            type = ChangeType.InputChange;

                            if (colId != null && coltype == SheetBeans.Header.ColType.dimension)
                            {
                                // Trying to paste into a dimension column !?

                                var ad = ActiveSheet.getAPDimensionFromColIdString(colId.Value);

                                // If dimension dialog is shown and user selected a dimension value, validate it!
                                if (Environment.DimensionDialogShown && Environment.SelectedDimensionValueId.HasValue && !Environment.SelectedDimensionValueId.Value.ToString(CultureInfo.InvariantCulture).Equals(gridCell.ValueId, StringComparison.OrdinalIgnoreCase))
                                {
                                    return false;
                                }

                                var isSameAsGridCell = pcell.StringValue?.Trim().Equals(gridCell.value?.Trim(), StringComparison.OrdinalIgnoreCase) ?? false;
                                var isMappedDim = ad != null && ad.LinkedDimensionId != 0;

                                // A mapped dimension shows a linked element, so retyping its name
                                // is handled as a real change instead of being undone here.
                                if (!isSameAsGridCell && isMappedDim)
                                {
                                    // This might be an attempt to change the dimension name for a mapped element
                                    return false;
                                }


                                if (isSameAsGridCell)
                                {
                                    var hasColIdDim = ActiveSheet.ChangeList.HasChangeNotCellNote(acctNode.acctId, colId);
                                    var hasLinkedColIdDim = isMappedDim && ActiveSheet.ChangeList
                                                    .HasChangeNotCellNote(acctNode.acctId, new ColumnId("dim" + ad.LinkedDimensionId.ToString("D", NumberFormatInfo.InvariantInfo)));
                                    // Neither this column nor its linked "dim<id>" column has a
                                    // pending change, so re-entering the same name only repeats
                                    // what the model already holds. Only this one cell is
                                    // reverted.
                                    if (!hasColIdDim && !hasLinkedColIdDim && !string.IsNullOrEmpty(pcell.StringValue))
                                    {
                                        // If we're pasting dimension name itself and its not changed then this is a spurious event
                                        tryUndo(new[] { pcell }, Enumerable.Empty<ExcelPlanningCell>());
                                        return true;
                                    }
                                }

                                // Mapped dimensions are not editable, and never input into via drag & drop
                                // If we don't return here the cells will get override [RELC-8817]
                                if (isMappedDim)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        type = ChangeType.InputChange;
                    }

                    // If the model already holds a pending change for this account and column, the
                    // edit must go through processing, so that change is not overwritten by
                    // treating the event as spurious.
                    var change = ActiveSheet.ChangeList.FindChange(
                        acctNode.acctId, type, colId);
                    if (change != null)
                    {
                        ret = false;
                        return ret;
                    }
                }
                else
                {
                    // Outside the account grid, retyping an account's own name is treated as a
                    // no-op.
                    if (target.get_Value(Missing.Value)?.ToString().Trim() == acctNode?.name && acctNode != null)
                    {
                        ret = true;
                    }
                }
            }

            return ret;
        }
        #region thisAddin Event handlers

        public void WorksheetChange(Range target)
        {
            // By default, warnings are shown and bad edits are undone.
            WorksheetChange(target, true);
        }

        /// Is called when a cell is changed
        public void WorksheetChange(Range target, bool displayErrors)
        {

            try
            {
                ThisAddIn ourself = Globals.ThisAddIn;
                // Events stay off while the handler runs, so its own writes and undos do not start
                // this handler again. The finally block turns them back on on every exit path.
                ourself.Application.EnableEvents = false;
                ourself.Application.ScreenUpdating = false;
                var ws = target.Parent as Worksheet;

                //For some reason it is not always current sheet
                if (!((ws != null) && ExcelAddinUtilities.nameExists(ws, "AdaptiveDataRange")))
                {
                    return;
                }

                var goods = new List<ExcelPlanningCell>();

                if (CheckForSpuriousChangeEvent(target))
                {
                    return;
                }

                // Check for a bunch of edge cases involving hiding and highlight for example.
                if (checkEdgeCasesInvolvingRowsColumns(target))
                {
                    Utilities.standardWarningMsg(Strings.CellProtectedWarning);
                    // This is Excel's undo, not tryUndo, so there is no manual fallback if it
                    // fails.
                    Application.Undo();
                    return;
                }

                //Mark all cells that have were changed (or were invalid)
                //as good or bad (Bad cells will be marked as change back
                //at the end of the function)
                List<ExcelPlanningCell> bads = findBadChanges(target, goods, (target.Count == 1 && displayErrors));
                if (bads.Count > 0)
                {
                    // With displayErrors off, as in the formula rescan, bad cells are left in
                    // place and the good cells are still submitted.
                    if (displayErrors)
                    {
                        if (target.Count > 1)
                        {
                            Utilities.standardWarningMsg(Strings.CellProtectedWarning);
                        }
                        tryUndo(goods, bads);

                        return;
                    }
                }

                // there may be some net new rows that need streaming back.  And
                // or cell invalidations that need to be processed.
                // The action controller will take care of the adding of new rows.

                //!! Important!!!  if the spreadsheet is copied then the 'accepted' left
                //part of the copied spreadsheet will just bring back the server view,
                //but any rows or cells below it will be accepted as new values only
                //to the new sheet!
                string asguid = ThisAddIn.readAdaptiveSheetGUID(ws);

                //Ignore cell changes happen during sheet refresh
                if (!String.IsNullOrWhiteSpace(asguid) && goods.Count > 0)
                {

                    if (ActiveSheet.PlanningSheetType == APSheetType.RelationalSheet)
                    {
                        // Let's not allow Inserting in a Grid Sheet
                        if (thisAddIn.TaskPaneManager.CurrentTreeView != null)
                        {
                            thisAddIn.TaskPaneManager.CurrentTreeView.yAxisDimensionListmoveDown.IsEnabled = false;
                            thisAddIn.TaskPaneManager.CurrentTreeView.yAxisDimensionListmoveUp.IsEnabled = false;
                        }
                    }


                    CellValueUpdateResponse response = null;
                    if (ActiveSheet.PlanningSheetType == APSheetType.OfflineSheet)
                    {
                        ApplicationMessageBox.Show(Strings.OfflineModeNotSupportedMessage);
                        // bads may hold cells too, because this is reached when displayErrors is
                        // false.
                        tryUndo(goods, bads);
                        return;
                    }

                    var invalidCountBefore = ActiveSheet.InvalidRowCount;
                    Environment.ExecuteAction(delegate
                    {
                        response = adaptiveSheet.BatchChange(delegate
                        {
                            foreach (var change in goods)
                            {
                                // The first change that HandleCellChange rejects stops the batch.
                                // Changes after it are not sent.
                                if (!HandleCellChange(change, true))
                                {
                                    return; // break
                                }
                            }
                        });
                    });

                    //after we invalidate some rows if we wanted to notify the user we would display
                    //the messages here. And check to see if anyrows were returned.
                    if (displayErrors)
                    {
                        if (response?.DacCheckFailedRows?.Count > 0)
                        {
                            thisAddIn.ShowDacCheckFailedRowsMessages(response.DacCheckFailedRows, adaptiveSheet);
                        }
                        else
                        {
                            // The message list is closed only when this edit cleared the last
                            // invalid row that existed before it.
                            if (invalidCountBefore > 0 && ActiveSheet.InvalidRowCount == 0)
                            {
                                thisAddIn.CloseCurrentMessageListBox();
                            }
                        }
                    }
                }

            }
            finally
            {
                // These come from the controller's Application field instead of Globals. Both are
                // assumed to be the same host.
                Application ourself = Application;
                ourself.EnableEvents = true;
                ourself.ScreenUpdating = true;
                thisAddIn.refreshUI();
            }

        }

        public void HandleIndirectChanges(ICollection<Styles> stylesList, CellValueUpdateResponse cus)
        {
            if (stylesList == null)
            {
                throw new ArgumentNullException(nameof(stylesList));
            }

            // A response with no results means there is nothing to write back. This is not an
            // error.
            if (cus?.Results == null)
            {
                return;
            }

            bool preserveFormatting = adaptiveSheet.preserveFormatting;
            // Distinct drops repeated results, so each one is written once.
            foreach (var cell in cus.Results
                                        .Distinct())
            {
                ColumnId colId = new ColumnId(cell.Coordinate.Column);
                SheetBeans.Header xlCellHeaderInfo = adaptiveSheet.GetGridCellHeader(colId);
                if (xlCellHeaderInfo == null) continue;

                bool isAccount = adaptiveSheet.AccountTree.rowsByAid.ContainsKey(cell.Coordinate.Row);
                CellAddress gridCellAddress = adaptiveSheet.GetCellAddress(cell);
                SheetBeans.Header.ColType columnType = xlCellHeaderInfo.type;


                switch (columnType)
                {
                    case SheetBeans.Header.ColType.unknown:
                    case SheetBeans.Header.ColType.allocation:
                        continue;
                }

                // xlCell is null for hidden columns and for rows that are not accounts. The writes
                // below then only update the model, not the grid.
                Range xlCell = xlCellHeaderInfo.IsHiddenColumn || !isAccount ? null : adaptiveSheet.GetRange(gridCellAddress);

                // This must stay non-null wherever the number-format branch below can run. Both
                // depend on !preserveFormatting and !IsHiddenColumn.
                Styles styles = !preserveFormatting && !xlCellHeaderInfo.IsHiddenColumn
                                      ? Styles.GetChangeCellStyle(gridCellAddress)
                                      : null;

                if (cell.Value.IsBlank)
                {
                    xlCell?.set_Value(Missing.Value, null);
                }
                else
                {
                    if (columnType == SheetBeans.Header.ColType.dimension)
                    {
                        var node = adaptiveSheet.AccountTree.lookupNodeByAid(cell.Coordinate.Row);

                        if (xlCell != null)
                        {
                            var display = adaptiveSheet.getDimensionValueFromCell(cell);
                            // indent the first column if appropriate
                            if (ModeledSheet && node.ChildSplit && gridCellAddress.Column == 1)
                            {
                                xlCell.set_Value(Missing.Value, string.Format(CultureInfo.CurrentCulture, "     {0}", display));
                            }
                            else
                            {
                                xlCell.set_Value(Missing.Value, display);
                            }
                        }

                        // I don't know how this works here since we don't have hidden dimensions anymore.
                        // keeping the code just in case we may need this.
                        Dimension dim;
                        // Attribute or hidden dimension values are put into the change list as
                        // well as the grid, so they are submitted with the row.
                        if (
                            isAccount &&
                            adaptiveSheet.SheetModel.dimensions.TryGetValue(colId.Number, out dim) &&
                            dim != null &&
                            (xlCellHeaderInfo.IsAttribute || xlCellHeaderInfo.IsHiddenColumn)
                            )
                        {
                            RowInfo pRowInfo;
                            adaptiveSheet.GetRowInfo(Environment, node.xlRow, out pRowInfo);
                            AddChange(
                                      adaptiveSheet.GetGridCell(
                                          cell.Coordinate.Row, colId),
                                      colId.Value,
                                      node.acctId,
                                      0.0,
                                      cell.Value.StringValue,
                                      node,
                                      pRowInfo,
                                      colId,
                                      false
                                      );
                        }
                    }
                    else if (xlCellHeaderInfo.DataType != DisplayAsType.text)
                    {
                        // Leverage number formatting for rendered values
                        if (xlCell != null)
                        {
                            // Value2 writes the raw number, so the cell's number format controls
                            // how it is shown.
                            xlCell.Value2 = cell.Value.Value;
                        }
                    }
                    else
                    {
                        xlCell?.set_Value(Missing.Value, cell.Value.Value);
                    }

                    // Special handling for numbers (non-textual data) to support
                    // percentages etc.
                    // Don't update styles if its existing element inputted into a hidden mapped dimension column
                    // [RELC-7753]
                    if (xlCell != null && !preserveFormatting && !xlCellHeaderInfo.IsHiddenColumn && isAccount  &&
                                        xlCellHeaderInfo.DataType != DisplayAsType.text)
                    {
                        // Adjust styling based on cell output
                        var cellType = xlCell.get_Value(Missing.Value)?.GetType();
                        // Only a cell that Excel holds as a double can take the Percent style.
                        // Text results keep the default format.
                        if (cellType == typeof(double) && IsPercent(gridCellAddress))
                        {
                            xlCell.Style = "Percent";
                        }
                        else
                        {
                            // default to normal display - leverage common styling info
                            styles.numberFormat = "#,##0";
                        }
                    }
                }

                // This is the same condition that built styles and xlCell, so no null style is
                // added.
                if (xlCell != null && !preserveFormatting && !xlCellHeaderInfo.IsHiddenColumn && isAccount)
                {
                    stylesList.Add(styles);
                }
            }
        }

        private bool IsPercent(CellAddress cellAddress)
        {
            var display = false;
            if (CubeSheet)
            {
                CubeSheetBeans.Tuple cubeCell = ActiveSheet.CellToTuple(cellAddress);

                CubeSheetBeans.CubeVal accountVal = cubeCell?.getAccountCubeVal();
                if (accountVal != null)
                {
                    display = accountVal.DisplayAsType == DisplayAsType.percent;
                }
            }
            else if (ActiveSheet.SheetModel.sheetColumns != null &&
                ActiveSheet.GetGridColType(cellAddress) == SheetBeans.Header.ColType.number)
            {
                var driver = ActiveSheet.GetAPDriver(cellAddress.Column);
                if (driver != null && driver.DriverType == DriverType.standard &&
                    driver.DisplayAs == DisplayType.percent
                    )
                {
                    display = true;
                }
            }
            else
            {
                AccountTreeNode node = null;
                ActiveSheet.GetGridCell(cellAddress, out node);
                // node is dereferenced here before the null-conditional checks below, so this
                // branch expects GetGridCell to set it.
                if (node.IsTotal)
                {
                    // Total accounts never explicitly set DisplayAs, so inherit from parent
                    display = node?.parent?.DisplayAsType == DisplayAsType.percent;
                }
                else
                {
                    display = node?.DisplayAsType == DisplayAsType.percent;
                }
            }

            return display;
        }

        ///<summary>Find cells in Open Cell or Data Range with with formulas change.
        /// Process using WorksheetChange</summary>
        [ExcludeFromCodeCoverage]
        public void HandleChangeInFormulas()
        {
            Worksheet ws = adaptiveSheet.m_Sheet;

            Range ar = ExcelAddinUtilities.GetAdaptiveDataRange(ws);
            if (ar == null)
            {
                return;
            }
            try
            {
                // Reusing WorksheetChange with displayErrors false validates and submits formula
                // cells without warnings or undo.
                WorksheetChange(ar.SpecialCells(XlCellType.xlCellTypeFormulas), false);

                return;
            }
            catch (COMException exp) when (exp.HResult == -2146827284)
            {
                // Specified cell type not found. No action is required.
            }

            return;
        }

        #endregion
    }

}
