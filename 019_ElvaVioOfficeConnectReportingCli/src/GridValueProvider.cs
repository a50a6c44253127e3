/*
 * Reads a fixed rectangular block of an Excel worksheet and serves its cell values or formulas
 * from cached 2-D arrays. The constructor fixes the sheet and the range. GetValues and GetFormulas
 * each fetch their array on the first call and reuse it afterwards, so later edits to the sheet
 * are not seen. GetValue and the indexer turn an absolute sheet address into a 1-based index into
 * the cached values array.
 */
using ElvaVio.Common.Office.Excel;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal class GridValueProvider : IGridValueProvider
    {
        private readonly RangeInfo rangeInfo;
        private readonly Excel.Worksheet sheet;

        /// <summary>
        /// Null until the first GetValues call; once filled it is never refreshed.
        /// </summary>
        private object[,] values = null;
        private object[,] formula = null;

        public object this[int row, int column] { get { return GetValues()[row, column]; } }

        public object[,] GetValues()
        {
            if (this.values != null)
            {
                return this.values;
            }

            // For a single cell, Value2 returns a bare value rather than an array. Widening a
            // one-cell range by one column keeps the result an object[,], so the cast and the
            // indexer still work.
            var range = this.sheet.GetRange(rangeInfo.StartRow, rangeInfo.StartColumn, rangeInfo.EndRow, rangeInfo.CellCount == 1 ? rangeInfo.EndColumn + 1 : rangeInfo.EndColumn);
            this.values = (dynamic)range.Value2;

            return this.values;
        }

        public object[,] GetFormulas()
        {
            if (formula != null)
            {
                return formula;
            }

            var range = this.sheet.GetRange(rangeInfo.StartRow, rangeInfo.StartColumn, rangeInfo.EndRow, rangeInfo.CellCount == 1 ? rangeInfo.EndColumn + 1 : rangeInfo.EndColumn);
            // Widened the same way as in GetValues, so Formula also comes back as a 2-D array.
            this.formula = (dynamic)range.Formula;

            return formula;
        }

        public GridValueProvider(Excel.Worksheet sheet, RangeInfo rangeInfo)
        {
            this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));

            if (rangeInfo.IsEmpty)
            {
                throw new ArgumentException("Value can't be empty.", nameof(rangeInfo));
            }

            this.rangeInfo = rangeInfo;
        }

        public object GetValue(ElvaVio.OfficeConnect.Common.CellAddress cellAddress)
        {
            if (cellAddress.IsEmpty)
            {
                throw new ArgumentException("Value can't be empty.", nameof(cellAddress));
            }

            if(!this.rangeInfo.IsInRange(cellAddress))
            {
                throw new ArgumentOutOfRangeException(nameof(cellAddress), "The cell is outside of the expected range.");
            }

            // Example: a range starting at row 3, column 2 and a cell at row 4, column 5 give the
            // index [2, 4].
            var row = cellAddress.Row - rangeInfo.StartRow + 1;  //Excel indices are 1-based
            var column = cellAddress.Column - rangeInfo.StartColumn + 1;
            return this[row, column];
        }
    }
}
