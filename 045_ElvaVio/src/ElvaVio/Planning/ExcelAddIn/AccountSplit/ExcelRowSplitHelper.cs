using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Planning.Sheets.AccountSplit;

namespace ElvaVio.Planning.ExcelAddIn.AccountSplit
{
    /// <summary>
    /// Carries the template row's formulas onto the rows created when a plan row is split, limited
    /// to the column span StartColumn..EndColumn.
    /// </summary>
    public class ExcelRowSplitHelper : RowSplitHelper
    {
        public int StartColumn { get; }
        public int EndColumn { get; }

        /// <summary>
        /// Keyed by column number and holds each formula as Excel reports it. Null when formulas
        /// are not handled or the span had no formula cells.
        /// </summary>
        readonly Dictionary<int, string> formulas;

        public ExcelRowSplitHelper(AdaptiveSheet sheet, int row, bool handleFormulas, int startColumn, int endColumn)
            : base(sheet, row, handleFormulas)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }
            // The formulas are captured here, before any rows are added, so they still reflect the
            // template row.
            if (handleFormulas)
            {
                this.formulas = MapFormulasInRow(sheet.m_Sheet, row, startColumn, endColumn);
            }

            this.StartColumn = startColumn;
            this.EndColumn = endColumn;
        }

        public override void UpdateRow(int row)
        {
            // A null map means there is nothing to copy, so the call does nothing.
            if (this.formulas != null)
            {
                UpdateFormulasOnRow(row);
            }
        }

        private void UpdateFormulasOnRow(int row)
        {
            // A negative row is treated as "no target row" and skipped.
            if (row < 0)
                return;

            var sheet = ((AdaptiveSheet)this.Sheet).m_Sheet;
            foreach (KeyValuePair<int, string> item in this.formulas)
            {
                Excel.Range templateCell = sheet.Cells[this.Row, item.Key];
                Excel.Range lastCell = sheet.Cells[row, item.Key];

                // Only when the target lies below the template and the template cell is read-only
                // does its formula get removed, so the formula ends up on the new row alone.
                if (this.Row < row && this.Sheet.IsCellReadOnly(new CellAddress(this.Row, item.Key)) && templateCell.HasFormula)
                {
                    templateCell.Formula = null;
                }

                // Read-only target cells are left untouched. The formula text is written exactly
                // as captured, with no adjustment for the row offset.
                if (!this.Sheet.IsCellReadOnly(new CellAddress(row, item.Key)))
                {
                    lastCell.Formula = item.Value;
                }
            }
        }

        /// <summary>
        /// Returns null instead of an empty map when the span holds no formula cells, and callers
        /// test for null.
        /// </summary>
        static Dictionary<int, string> MapFormulasInRow(Excel.Worksheet sheet, int row, int startColumn, int endColumn)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            Excel.Range start = sheet.Cells[row, startColumn];
            Excel.Range end = sheet.Cells[row, endColumn];
            Excel.Range range = sheet.Range[start, end];

            Excel.Range formulaCells = ExcelFormulaHelper.GetFormulaCells(range);

            if (formulaCells != null)
            {
                var formulas = new Dictionary<int, string>();
                foreach (Excel.Range cell in formulaCells.Cells)
                {
                    // A column appears only once in a single row, so each key is written only one
                    // time.
                    formulas[cell.Column] = cell.Formula;
                }
                return formulas;
            }
            else
            {
                return null;
            }
        }
    }
}
