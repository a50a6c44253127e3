/*
 * Tracks the note text of one selected Excel cell so that note edits made in the grid become
 * pending changes on an adaptive planning sheet. SelectionChange first commits whatever was cached
 * for the previously selected cell. It then caches the new range and its trimmed note text if the
 * range is a single cell that passes the validation checks. CommitNoteChange compares the cached
 * text with the cell's current note and records an add, delete or update in the sheet's change
 * list, with Excel events switched off while it runs and the cache cleared afterwards.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.OfficeConnect.Windows;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.Planning.ExcelAddIn
{
    public class CellNotesHelper
    {
        /// <summary>
        /// The range whose note was cached at selection; while it is null nothing is pending and
        /// CommitNoteChange does nothing.
        /// </summary>
        private Range prevRange;
        /// <summary>
        /// Trimmed note text at selection time, or an empty string when the cell had no note;
        /// compared ordinally with the current text on commit.
        /// </summary>
        private string prevCommentText;

        /// <summary>
        /// Static check usable without an instance: a range of more than one cell is rejected, a
        /// single cell goes through the general note validation helper, and on cube sheets it must
        /// also pass the tuple checks in CanModifyNoteCubeSheet.
        /// </summary>
        public static bool CanModifyNote(AdaptiveSheet sheet, Range target)
        {
            if(sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            if(target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            // A selection such as A1:B2 has CountLarge 4 and returns false here, so notes are only
            // ever tracked per single cell.
            if (target.Cells == null || target.Cells.CountLarge != 1)
            {
                return false;
            }

            var cell = new ElvaVio.OfficeConnect.Common.CellAddress(target.Row, target.Column);
            bool notesCanBeModified = CellNoteValidationHelper.CanModifyNote(sheet, cell);

            if (notesCanBeModified && sheet.PlanningSheetType == APSheetType.CUBESHEET)
            {
                notesCanBeModified = CanModifyNoteCubeSheet(sheet, cell);
            }

            return notesCanBeModified;
        }

        /// <summary>
        /// Initializes previous state cache for cell note care
        /// </summary>
        public void SelectionChange(AdaptiveSheet sheet, Range range)
        {
            if(range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            // Committing before caching records any edit made on the previous cell; without this,
            // moving the selection would overwrite the cache and lose that pending note change.
            CommitNoteChange(sheet);

            if (CanModifyNote(sheet, range))
            {
                prevRange = range; //MUST save cell address to avoid unanticipated commit, since comment can be changed from saved sheet data without regard for selection
                // Trimming here and on commit means whitespace-only edits are not changes, e.g. a
                // note edited from "x" to " x " compares equal.
                prevCommentText = range.Comment?.Text().Trim() ?? string.Empty;
            }
        }

        /// <summary>
        /// Drops the cache without recording anything; CommitNoteChange then does nothing until
        /// SelectionChange caches another cell.
        /// </summary>
        public void ClearNoteChange()
        {
            prevRange = null;
            prevCommentText = null;
        }

        /// <summary>
        /// Forces any pending changes to note in previous state cache
        /// </summary>
        public void CommitNoteChange(AdaptiveSheet sheet)
        {
            if (prevRange != null)
            {
                // Events are switched off so the cell writes made while recording (such as
                // restyling the cell) do not re-enter the add-in's handlers; the previous event
                // state is restored in finally.
                var eventState = ExcelAddinUtilities.flipEventsOff();
                try
                {
                    var commentText = prevRange.Comment?.Text().Trim() ?? string.Empty;

                    // Empty to text is an add, text to empty is a delete, and any other ordinal
                    // difference is recorded as a note change carrying the new text; when both
                    // texts are empty or equal, nothing is recorded.
                    if (string.IsNullOrEmpty(prevCommentText) && !string.IsNullOrEmpty(commentText) )
                    {
                        AddCellNote(sheet, prevRange);
                    }
                    else if (!string.IsNullOrEmpty(prevCommentText) && string.IsNullOrEmpty(commentText) )
                    {
                        DeleteCellNote(sheet, prevRange);
                    }
                    else if (!prevCommentText.Equals(commentText, StringComparison.Ordinal))
                    {
                        AddCellNote(sheet, prevRange);
                    }
                }
                catch (COMException ex)
                {
                    // COM failures are logged and not rethrown; the cache is still cleared in
                    // finally, so the edit is not retried on a later commit.
                    Logger.LogException(ex);
                }
                finally
                {
                    ClearNoteChange();
                    ExcelAddinUtilities.flipEventsTo(eventState);
                }
            }
        }

        /// <summary>
        /// Records a CELLNOTE change for one cell only when the cell intersects the adaptive data
        /// range, or sits in column 1 under a CUBE-type column header; the UI is refreshed in every
        /// case.
        /// </summary>
        private static void AddCellNote(AdaptiveSheet sheet, Range Target)
        {
            try
            {
                Worksheet worksheet = Target.Worksheet;
                Range dataRange = ExcelAddinUtilities.GetAdaptiveDataRange(worksheet);
                Range intersect = Globals.ThisAddIn.Application.Intersect(dataRange, Target);
                bool overrideForTotals = false;
                // A null sheet records nothing, but the finally block still refreshes the UI.
                if (sheet == null)
                {
                    return;
                }

                if (sheet.GetGridCellHeader(Target.Column).type == SheetBeans.Header.ColType.CUBE)
                {
                    overrideForTotals = true;
                }

                if (intersect != null || (overrideForTotals && Target.Column == 1))
                {
                    int j = Target.Column;
                    int i = Target.Row;

                    RowInfo updatedRowInfo;
                    string responseType = sheet.GetRowInfo(Globals.ThisAddIn, i, out updatedRowInfo);

                    // Without row info the user sees the saving error and no change is recorded.
                    if (updatedRowInfo == null)
                    {
                        ApplicationMessageBox.Show(Strings.SavingValuesError);
                        return;
                    }

                    string text = Target.Comment?.Text().Trim() ?? string.Empty;
                    // Notes are capped at 4000 characters; a 4500-character note is recorded as
                    // its first 4000.
                    if (text.Length > 4000)
                    {
                        text = text.Substring(0, 4000);
                    }

                    AccountTreeNode rowNode = sheet.xlRowToAcctRow(i);
                    ColumnId colId = sheet.GetColumnId(j);
                    var viewByMode = sheet.ViewByMode == ViewMode.ROW_HIERARCHY;
                    if (!string.IsNullOrEmpty(rowNode.PlanName))
                    {
                        updatedRowInfo.Plan = rowNode.PlanId.ToString(CultureInfo.InvariantCulture);
                    }

                    Change theChange = new Change(null, null, null, colId, text, Change.ChangeType.CELLNOTE);
                    // In row-hierarchy view a row is a total when its account node says so; in
                    // other views it is a total when the grid plan has children.
                    bool totalRow =  viewByMode ? rowNode.IsTotal : sheet.grid.planHasChildren;
                    if (sheet.PlanningSheetType != APSheetType.PUBLIC_DATASOURCE && totalRow)
                    {
                        // Outside public data source sheets, a total row gets RollupMode "1"
                        // unless it counts as a bottom row: in row-hierarchy view an account id
                        // containing "-", otherwise a selected level containing "(Only)".
                        bool bottomRow = viewByMode ? rowNode.acctId.Contains("-") : sheet.theSelectedLevel.Contains("(Only)");
                        if (!bottomRow)
                        {
                            theChange.RollupMode = "1";
                        }
                    }

                    sheet.AddChange(responseType, updatedRowInfo, theChange);

                    Styles.styleChange(Target);

                    Globals.ThisAddIn.NotifySheetChanged();
                }
            }
            finally
            {
                Globals.ThisAddIn.refreshUI();
            }

        }

        /// <summary>
        /// When a note change for this cell is still pending in the change list, it is removed,
        /// cancelling the unsaved add; otherwise a CELLNOTE_DELETE change is recorded for the cell.
        /// </summary>
        private static void DeleteCellNote(AdaptiveSheet sheet, Range Target)
        {
            try
            {
                if (sheet == null)
                {
                    return;
                }

                int column = Target.Column;
                int row = Target.Row;

                RowInfo updatedRowInfo;
                string responseType = sheet.GetRowInfo(Globals.ThisAddIn, row, out updatedRowInfo);

                // This path tests the returned response type for null, while AddCellNote tests the
                // row info.
                if (responseType == null)
                {
                    ApplicationMessageBox.Show(Strings.SavingValuesError);
                    return;
                }

                AccountTreeNode rowNode = sheet.xlRowToAcctRow(row);
                ColumnId colId = sheet.GetColumnId(column);

                string rowPlanId = rowNode.PlanId.ToString(CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(rowPlanId))
                {
                    updatedRowInfo.Plan = rowPlanId;
                }

                Change existingNoteChange = sheet.ChangeList.FindChange(responseType, Change.ChangeType.CELLNOTE, colId);

                if (existingNoteChange != null)
                {
                    sheet.ChangeList.DeleteChange(responseType, existingNoteChange);
                }
                else
                {
                    sheet.AddChange(responseType, updatedRowInfo, new Change(null, null, null, colId, null, Change.ChangeType.CELLNOTE_DELETE));
                }

                Globals.ThisAddIn.NotifySheetChanged();
            }
            finally
            {
                Globals.ThisAddIn.refreshUI();
            }
        }

        /// <summary>
        /// A cube-sheet cell can take a note only when it maps to a tuple whose account is valid at
        /// that row and level and whose row attributes have their owning dimensions on rows; each
        /// failed check returns false at once.
        /// </summary>
        private static bool CanModifyNoteCubeSheet(AdaptiveSheet sheet, OfficeConnect.Common.CellAddress cell)
        {
            //Local changes invalidate the cell tuples, so return false
            if (sheet.DimensionsChanged)
            {
                return false;
            }

            CubeSheetBeans.Tuple cellTuple = sheet?.CellToTuple(cell);
            if (cellTuple == null)
            {
                return false;
            }

            var accountTuple = cellTuple.getAccountCubeVal();
            // A missing account rejects the cell, and a parent account (one with a first child) is
            // accepted only on a total row.
            if (accountTuple == null || (accountTuple.FirstChild != null && !cellTuple.totalRow))
            {
                return false;
            }

            // On a non-actuals version, cells holding actuals are rejected unless the account is
            // cumulative.
            if ( !sheet.Version.IsActualsVersion && !accountTuple.isCummulativeAccount() )
            {
                var gridCell = sheet.GetGridCell(cell, out var _);
                if (gridCell.isActuals)
                {
                    return false;
                }
            }

            //assumption account values are only valid at ALLp and ALLo levels
            if (accountTuple.isAssumptionAccount() && !cellTuple.getLevelCubeVal().isRootId())
            {
                return false;
            }

            // Each row attribute needs its owner on the rows: a dimension attribute needs a row
            // value whose dimension id equals the attribute's parent id, and account or level
            // attributes need the account or level dimension among the row dimensions.
            var attributes = cellTuple.rowsVals(cv => cv.Attribute);
            foreach (var attribute in attributes)
            {
                bool valid = true;
                if (attribute.Dimension.typeDimensionAttribute())
                {
                    valid = cellTuple.rowsVals(rv => rv.Dimension.idAsInt == attribute.Dimension.parentId).Count > 0;
                }
                else if (attribute.Dimension.typeAccountAttribute())
                {
                    //the account dimension must be in the row tree
                    valid = cellTuple.rowDims(null).Exists((dim) => dim.IsAccount == true);
                }
                else if (attribute.Dimension.typeLevelAttribute())
                {
                    //the level dimension must be in the row tree
                    valid = cellTuple.rowDims(null).Exists((dim) => dim.IsLevel == true);
                }

                if (!valid)
                {
                    return false;
                }
            }

            // A tuple with any non-attribute column value is rejected, so only cells whose column
            // values are all attributes pass.
            var tupleColumns = cellTuple.colsVals(cv => cv.Attribute == false);
            if (tupleColumns.Count > 0)
            {
                return false;
            }

            return true;
        }
    }
}
