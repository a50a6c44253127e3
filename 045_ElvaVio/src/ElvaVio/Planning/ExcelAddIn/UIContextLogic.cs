using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Planning.Sheets;
using Microsoft.Office.Interop.Excel;
using System;
using System.Linq;
using System.Windows.Controls;
using ElvaVio.Common;
using ExcelRange = Microsoft.Office.Interop.Excel.Range;

namespace ElvaVio.Planning.ExcelAddIn
{
    public class UIContextLogic
    {
        private AdaptiveSheet ActiveSheet;
        private ThisAddIn ThisAddIn;

        // Private fields to hold context menu state that depends on the range selected
        private bool _canAddRow; // Whether the Add Row context menu item should be enabled
        private bool _canDeleteRow; // Whether the Delete Row context menu item should be enabled
        private bool _canSplitRow; // Whether the Split Row context menu item should be enabled
        private bool _totalRow; // Whether the selected row is a total row
        private bool _inAdaptiveRanges; // Whether the set of selected cells intersects an Adaptive Range
        private bool _inAdaptiveDataRange; // Whether the set of selected cells intersects an Adaptive Range that contains at least one data values cell

        // Public properties to expose above context menu state that has been stored in private fields
        public bool CanAddRow => _canAddRow;
        public bool CanDeleteRow => _canDeleteRow;
        public bool CanSplitRow => _canSplitRow;
        public bool CanExploreCell { get; private set; }
        public bool TotalRow => _totalRow;
        public bool InAdaptiveRanges => _inAdaptiveRanges;
        public bool InAdaptiveDataRange => _inAdaptiveDataRange;
        public bool CanToggleViewByMode { get; private set; }
        public bool ModeledSheet { get; private set; }
        public bool CubeSheet { get; private set; }
        public bool StdSheet { get; private set; }

        public UIContextLogic(AdaptiveSheet ActiveSheet, ThisAddIn ThisAddIn, ExcelRange Target)
        {
            if (ThisAddIn == null)
                throw new ArgumentNullException(nameof(ThisAddIn));
            this.ActiveSheet = ActiveSheet;
            this.ThisAddIn = ThisAddIn;

            // With no target or no sheet, every flag stays false. Each sheet-type flag is read
            // separately, so exactly one or none of them is true.
            if (Target != null && ActiveSheet != null)
            {
                this.StdSheet = ThisAddIn.getActiveSheetType() == APSheetType.STANDARD_VIEW_SHEET;
                this.CubeSheet = ThisAddIn.getActiveSheetType() == APSheetType.CUBE_VIEW_SHEET;
                this.ModeledSheet = ThisAddIn.getActiveSheetType() == APSheetType.MODELED_VIEW_SHEET;

                // Calculate whether the selection intersects an Adaptive Range
                this._inAdaptiveRanges = ExcelAddinUtilities.selectionInAdaptiveRange(this.ThisAddIn.Application, ActiveSheet.m_Sheet, Target);
                // The data range check is only worth running once the selection is known to be
                // inside an Adaptive Range.
                if (this._inAdaptiveRanges == true)
                    this._inAdaptiveDataRange = ExcelAddinUtilities.SelectionInNamedRange(this.ThisAddIn.Application, ActiveSheet.m_Sheet, Target, "AdaptiveDataRangeWithAccounts");

                // RowLogic must run before CalcCanCellExplore, because the explore check reads
                // TotalRow.
                this.RowLogic(Target);
                this.CalcCanCellExplore(Target);
                this.CalcCanToggleViewByMode(Target);
            }

        } // UIContextLogic()

        private void CalcCanCellExplore(ExcelRange Target)
        {
            if (this._inAdaptiveRanges == false)
            {
                this.CanExploreCell = false;
                return;
            }

            int visibleColIndex = ActiveSheet.SheetModel.GetHeaderIndexByExcelColumn(Target.Column, ActiveSheet.FirstColumn);

            var targetHeader = ((BaseSheet)ActiveSheet).GetGridCellHeader(Target.Column);
            var headerType = targetHeader?.type;
            // Only a single cell inside the account rows can be explored. Data rows start at sheet
            // row 3, so with 10 accounts in rowsByAid, rows 3 through 12 qualify.
            if (Target.Cells.CountLarge == 1
                && ActiveSheet.grid != null
                && Target.Row > 2
                && Target.Row <= 2 + ActiveSheet.accountRows.rowsByAid.Count
                && (headerType == SheetBeans.Header.ColType.ACCOUNT || headerType == SheetBeans.Header.ColType.BLOCK || headerType == SheetBeans.Header.ColType.STAT_BLOCK))
            {
                // Disable actions for shadow cells
                var acctRow = ActiveSheet.xlRowToAcctRow(Target.Row);
                // The data row is indexed by header position, shifted by the gap between the first
                // data column and the first column. A shadow cell at that position blocks
                // exploring even when the account itself is valid.
                if (acctRow != null && acctRow.dataRow[visibleColIndex - ActiveSheet.FirstDataColumn + ActiveSheet.FirstColumn]?.IsShadow == true)
                {
                    CanExploreCell = false;
                    return;
                }
                // Disable actions for non-selectable rows
                if (acctRow == null || String.IsNullOrEmpty(acctRow.acctId) || acctRow.acctId.StartsWith("S-", StringComparison.OrdinalIgnoreCase))
                {
                    CanExploreCell = false;
                    return;
                }
                // On a cube sheet, exploring needs a tuple for the cell. If there is a tuple but
                // the check below fails, CanExploreCell stays false.
                if (this.CubeSheet == true)
                {
                    CubeSheetBeans.Tuple tuple=ActiveSheet.CellToTuple(new CellAddress(Target.Row, Target.Column));
                    //we only inhibit the Can Cell Explore if navigation is not possible, in all other cases it's as if this user was navigating from the Report Builder interface
                    if (tuple != null)
                    {
                        //we allow to navigate a node if it's a leaf and there's a valid tuple, meaning that they are allowed to view the cube
                        if (acctRow.FirstChild == null)
                        {
                            this.CanExploreCell = true;
                            return;
                        }

                        string[] rowDimenstionValues = acctRow.getRowDimValues();
                        if (rowDimenstionValues != null)
                        {
                            // A parent row can be explored only when its row dimension values
                            // cover every vertical axis dimension. For example, 2 values against 2
                            // dimensions enable it. If any part of the chain is null, the count
                            // comparison is false.
                            int allocatedDimValues = rowDimenstionValues.Length;
                            if (allocatedDimValues == ActiveSheet?.CubeViewState?.VerticalAxisDimensions?.Count())
                            {
                                this.CanExploreCell = true;
                                return;
                            }
                        }
                    }
                    else
                    {
                        this.CanExploreCell = false;
                        return;
                    }
                }
                else
                {
                    // Disable action for modeled view totals
                    if (this.ModeledSheet == true && this.TotalRow == true)
                    {
                        this.CanExploreCell = false;
                        return;
                    }
                    this.CanExploreCell = true;
                }
            }

        } // CalcCanCellExplore()

        private void CalcCanToggleViewByMode(ExcelRange Target)
        {
            // View mode toggling applies only to standard and management sheets, and only inside
            // an Adaptive Range.
            if ((this._inAdaptiveRanges != true)
                || ((this.ThisAddIn.getActiveSheetType() != APSheetType.STANDARD_VIEW_SHEET)
                && (this.ThisAddIn.getActiveSheetType() != APSheetType.MANAGEMENT_SHEET)))
            {
                return;
            }

            // The selection must be a single cell in column A within the account rows, which start
            // at sheet row 3.
            if (Target.Cells.CountLarge == 1
                && ActiveSheet.accountRows != null
                && ActiveSheet.accountRows.rowsByAid != null
                && Target.Column == 1
                && Target.Row > 2
                && Target.Row <= ActiveSheet.accountRows.rowsByAid.Count + 2)
            {
                AccountTreeNode acctRow = ActiveSheet.xlRowToAcctRow(Target.Row);
                // Group, subtotal-group and group-total rows cannot switch view mode.
                if (acctRow == null || acctRow.groupRow || acctRow.stGroupRow || acctRow.totalForGroupRow)
                {
                    return;
                }

                this.CanToggleViewByMode = true;
            }

        } // CalcCanToggleViewByMode()

        private void RowLogic(ExcelRange Target)
        {
            APSheetType type = this.ThisAddIn.getActiveSheetType();

            // All of the below context menu items require the active sheet to be editable
            if (ActiveSheet.IsReadOnly || ActiveSheet.grid == null || ActiveSheet.grid.isEditable == false)
            {
                return;
            }

            // Sheet rows are offset by 2 from account-tree rows, so sheet row 3 looks up node 1.
            AccountTreeNode acctRow = ActiveSheet.accountRows?.lookupNode(Target.Row-2);

            // Also allow adding a row where a modeled sheet has no row yet
            if (acctRow == null && type == APSheetType.MODELED_VIEW_SHEET)
            {
                if ((this._inAdaptiveDataRange == true) || Target.Row == ActiveSheet.FirstDataRow)
                {
                    if (this.ThisAddIn.IsDacInstance && ActiveSheet.IsDisableAddRowPerDac)
                    {
                        this._canAddRow = false;
                        return;
                    }
                    this._canAddRow = true;
                    return;
                }
            }
            if (acctRow == null)
            {
                return;
            }

            // We're checking whether a total row or the last non-split row of the model is selected,
            // so we do this calc here since we need it for both standard/modeled sheets.
            this._totalRow = acctRow.IsTotal || (this.ModeledSheet && !acctRow.IsSplit && acctRow.nexSibling == null);

            if (type == APSheetType.MODELED_VIEW_SHEET)
            {
                int aidx = Target.Column - 1;
                // Only columns up to the visible header count are adaptive columns. Column A maps
                // to index 0.
                if (aidx < this.ActiveSheet.SheetModel.VisibleHeaderCount)
                {
                    // This is an adaptive column
                    var ACol = ((BaseSheet)ActiveSheet).GetGridCellHeader(Target.Column);
                    // The header rows, rows 1 and 2, never enable row actions.
                    if (ACol != null && Target.Row > 2)
                    {
                        ElvaVio.OfficeConnect.Planning.Sheets.ModelSheetController msc =
                            ActiveSheet.CreateModelSheetController();

                        // Adding a row does not depend on the selected row, but deleting and
                        // splitting do.
                        this._canAddRow = msc.CanAddRow();
                        this._canDeleteRow = msc.CanDeleteRow(acctRow);
                        this._canSplitRow = msc.CanSplitRow(acctRow);
                    }
                }
            }

        } // RowLogic()
    } // class UIContextLogic
} // namespace ElvaVio.Planning.ExcelAddIn
