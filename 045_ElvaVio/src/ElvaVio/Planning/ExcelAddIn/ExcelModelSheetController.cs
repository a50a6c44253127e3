/*
 * Adapts the shared model-sheet controller to an Excel worksheet. It writes cell values into the
 * sheet and applies row and cell styles unless the sheet preserves its own formatting. It also
 * sets the percent format and reports a session timeout or offline mode with a warning. Each
 * override works through the AdaptiveSheet passed at construction, which maps account rows and
 * header columns to worksheet positions.
 */
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.Planning.Client.ExcelPlanning;
using System;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using Interfaces = ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;

namespace ElvaVio.Planning.ExcelAddIn
{
    public class ExcelModelSheetController : ElvaVio.OfficeConnect.Planning.Sheets.ModelSheetController
    {
        private readonly AdaptiveSheet adaptiveSheet;
        public ExcelModelSheetController(ThisAddIn addin, AdaptiveSheet activeSheet)
            : base(addin, activeSheet)
        {
            this.adaptiveSheet = activeSheet;
        }

        protected override void ApplyRowFormatting(int row)
        {
            if (!adaptiveSheet.preserveFormatting)
            {
                var newRow = adaptiveSheet.xlRowToAcctRow(row);
                var styles = Styles.getRowStylesByHeader(adaptiveSheet.SheetModel.header.Where(h => !h.IsHiddenColumn).ToList(), row);
            
                Excel.Range rangeRow = (Excel.Range)adaptiveSheet.m_Sheet.Cells[2, 1];
                Excel.Range lastColRow = (Excel.Range)adaptiveSheet.m_Sheet.Cells[2, adaptiveSheet.SheetModel.VisibleHeaderCount];

                // The base range is worksheet row 2, from column 1 across the visible header
                // count, shifted down by the account row's index. With index 3 and 5 visible
                // headers it becomes row 5, columns 1 to 5.
                Excel.Range firstCell = adaptiveSheet.m_Sheet.Range[rangeRow, lastColRow].Offset[newRow.index, 0];
                // A multi-column range drops its last column, so 5 visible headers give styled
                // columns 1 to 4.
                if (firstCell.Columns.Count > 1)
                {
                    firstCell = firstCell.Resize[Type.Missing, firstCell.Columns.Count - 1];
                }
                Excel.Range startColumnCell = (Excel.Range)firstCell.Cells[1, 1];

                foreach (var style in styles)
                {
                    // A single style for a total row, a group row or a full-width style is applied
                    // to the whole range at once. Otherwise each style covers its own start and
                    // end columns.
                    if (firstCell.Columns.Count == style.len || newRow.IsTotal || newRow.stGroupRow || newRow.groupRow)
                    {
                        // We are done here if there is only 1 style for this row
                        if (styles.Count() == 1)
                        {
                            Styles.ApplyStyle(firstCell, style);
                            break;
                        }
                    }

                    // xlStartCol and xlEndCol count from the range's first cell: Cells[1, 1] on
                    // startColumnCell is that cell itself.
                    Excel.Range stylingStart = (Excel.Range)startColumnCell.Cells[1, style.xlStartCol];
                    Excel.Range stylingEnd = (Excel.Range)startColumnCell.Cells[1, style.xlEndCol];
                    Excel.Range styleRange = adaptiveSheet.m_Sheet.Range[stylingStart, stylingEnd];

                    Styles.ApplyStyle(styleRange, style);
                }
            }
        }

        protected override Boolean CheckSessionTimeoutAndWarn(string warning)
        {
            bool timedOut = false;
            // Returns true, after showing the given warning, both when the shared session data
            // reports a timeout and when the session is in offline mode.
            if (ElvaVio.OfficeConnect.Planning.Sheets.PlanningSessionData.Instance.HasSessionTimedOut() || this.SessionInformation.OfflineMode)
            {
                timedOut = true;
                Utilities.standardWarningMsg(warning);
            }
            return timedOut;
        }

        protected override void UpdateCellValue(Cell cell)
        {
            if (cell == null)
            {
                throw new System.ArgumentNullException("cell");
            }

            var headerName = adaptiveSheet.GetGridCellHeader(new ElvaVio.OfficeConnect.Planning.Sheets.ColumnId(cell.Coordinate.Column));
            // A null header and a hidden column both return here, because "!= false" is true for
            // null as well as for true.
            if (headerName?.IsHiddenColumn != false)
            {
                return;
            }
            var accountTreeNode = adaptiveSheet.accountRows.lookupNodeByAid(cell.Coordinate.Row);
            if (accountTreeNode == null)
            {
                return;
            }
            var visibleColumn = this.ActiveSheet.SheetModel.GetVisibleColumn(headerName.name);
            // -1 marks a header with no visible column. Any other index is shifted by the sheet's
            // first column to give the worksheet column.
            if (visibleColumn == -1)
            {
                return;
            }
            visibleColumn += adaptiveSheet.FirstColumn;
            Excel.Range xlRow = adaptiveSheet.m_Sheet.Cells[accountTreeNode.xlRow, visibleColumn];
            if (xlRow == null)
            {
                return;
            }

            // A blank value clears the cell. A column whose id contains "dim" is written through
            // the sheet's dimension lookup, and every other column gets the cell's string value.
            if (cell.Value.IsBlank)
            {
                xlRow.Value = null;
            }
            else if (cell.Coordinate.Column.Contains("dim"))
            {
                xlRow.Value = adaptiveSheet.getDimensionValueFromCell(cell);
            }
            else
            {
                xlRow.Value = cell.Value.StringValue;
            }
            if (!adaptiveSheet.preserveFormatting)
            {
                Styles.styleChange(xlRow);
            }
        }

        protected override void UpdateStyle(ElvaVio.OfficeConnect.Planning.Sheets.PlanningCell planningCell)
        {
            // The cell must be an ExcelPlanningCell because its worksheet range is styled; any
            // other PlanningCell throws ArgumentException.
            ExcelPlanningCell apCell = planningCell as ExcelPlanningCell;
            if (apCell == null)
            {
                throw new ArgumentException("Expected the cell parameter to be an ExcelAPCell", "planningCell");
            }

            if (!adaptiveSheet.preserveFormatting)
                Styles.styleChange(apCell.cell);
        }

        protected override void SetPercentageFormat(ElvaVio.OfficeConnect.Planning.Sheets.PlanningCell planningCell)
        {
            ExcelPlanningCell apCell = planningCell as ExcelPlanningCell;
            if (apCell == null)
            {
                throw new ArgumentException("Expected the cell parameter to be an ExcelAPCell", "planningCell");
            }

            // The percent format is set even when the sheet preserves its formatting, unlike the
            // style updates above.
            apCell.cell.Style = "Percent";
        }
    }
}
