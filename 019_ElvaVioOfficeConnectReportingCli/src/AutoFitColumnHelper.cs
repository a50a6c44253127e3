namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.Common.Office.Excel;
    using Microsoft.Office.Interop.Excel;
    using IAutoFitColumn = OfficeConnect.Reporting.Clients.Interfaces.IAutoFitColumn;

    /// <summary>
    /// This class contains VSTO specific business logic for auto-fitting columns.
    /// </summary>
    internal class AutoFitColumnHelper : IAutoFitColumn
    {
        private readonly Worksheet worksheet;
        private readonly int maximumColumnWidth;

        public AutoFitColumnHelper(Worksheet worksheet, int maximumColumnWidth)
        {
            this.worksheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
            this.maximumColumnWidth = maximumColumnWidth;
        }

        /// <summary>
        /// Widens only: a column never ends up thinner than before the call, and never wider than
        /// the maximum unless it was already wider.
        /// </summary>
        public Task AutoFitColumnWidthsAsync(IEnumerable<int> columns)
        {
            Throw.IfNullOrEmpty(columns, nameof(columns));

            // First compute the union of all ranges and store the intersecting width for
            // below.
            Range rangeUnion = null;
            var columnSizes = new List<(Range Column, double Size)>();
            // Distinct keeps the same column from being recorded twice with a width that is read
            // after it may already have changed.
            foreach (var col in columns.Distinct())
            {
                Range column = worksheet.Columns[col];
                // Hidden columns are left out so they are neither resized nor made visible by the
                // auto-fit.
                if (!column.Hidden)
                {
                    rangeUnion = worksheet.Union(rangeUnion, column);
                    columnSizes.Add((column, column.ColumnWidth));
                }
            }

            // Every requested column is hidden, so there is nothing to fit.
            if (rangeUnion == null)
            {
                return Task.CompletedTask;
            }

            /* Why the overkill in code? Two issues.
             *
             * 1) EntireColumn only works on a full-column range, otherwise
             *    it interacts sporadically with non-contiguous ranges. So we instead use
             *    the entire REPORT range, not the entire COLUMN range, this yields non-perfect
             *    results for ranges that don't include entire columns. The best candidates
             *    to those are number columns that are ONLY numbers, since autofit only
             *    cares about the used range. You can't continuously shrink a column window
             *    past the smallest <NO MARGIN> number in the range.
             * 2) Autofit is broken when a number used range can escape the column window,
             *    which can extend beyond the width of the workbook before a maximum width
             *    is hit. So we compute the NEW width of the column, and if the number columns
             *    are bigger than the maximum width, we set them manually to the maximum width.
             *
             * The BIGGEST CHALLENGE is we CANT get visible cells of either hidden rows or
             * column ranges using Excel interop. So instead we get the bounding box, and get the union
             * of the Special Cells visible that have values (can't autofit without values). If there
             * is a null rangeUnion here there are no values in any of the rows or columns.
             *
             * To try and further improve accuracy for non-numeric columns, we can cache those autofit
             * widths here, and then the widths will be at least respected as no thinner than the initial
             * screen width. This won't resolve the code below issue but will offer a little bit of improvement
             * towards the autofit but never showing non-number values entirely.
             *
             * If you think of any better way of doing this please refactor; but also note that
             * running equivalent test code on the raw sheet-level Excel functionality will
             * yield the same results, so until Microsoft fixes these bugs or teaches us how
             * how to circumvent them in some way there isn't a better way to do this.
             *
             * It's also imperative to note the worksheet.Columns.AutoFit and range.columns.autofit
             * functionality are NOT the same, and it's important NEVER to use them as they
             * exhibit various soft failure bugs, especially regarding visible cell ranges.
             */
            try
            {
                // Narrows the union down to visible cells that hold numeric constants; only those
                // cells drive the auto-fit.
                var visibleCellRange = rangeUnion.SpecialCells(XlCellType.xlCellTypeVisible, XlSpecialCellsValue.xlNumbers)
                    .SpecialCells(XlCellType.xlCellTypeConstants, XlSpecialCellsValue.xlNumbers);
                visibleCellRange?.EntireColumn.AutoFit();
            }
            catch (COMException ex) when (ex.ErrorCode == -2146827284)
            {
                // No Cells Found (-2146827284, 0x800A03EC)
                // No cells were found in any of the columns
            }

            // Example with a maximum of 50: start width 12 that fit to 8 goes back to 12, and a
            // fit to 80 is cut to 50. A fit to 30 is kept.
            foreach (var item in columnSizes)
            {
                var column = item.Column;
                var startWidth = item.Size;
                double newSize = column.ColumnWidth;
                if (newSize < startWidth)
                {
                    column.ColumnWidth = startWidth;
                }
                else if (newSize > maximumColumnWidth)
                {
                    column.ColumnWidth = maximumColumnWidth;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike AutoFitColumnWidthsAsync, this version keeps neither a minimum nor a maximum
        /// width, and a null or empty list is simply ignored.
        /// </summary>
        public Task AutoFitColumnsAsync(IEnumerable<int> columns)
        {
            if (columns.IsNullOrEmpty())
            {
                return Task.CompletedTask;
            }

            Range rangeUnion = null;
            foreach (var col in columns)
            {
                Range column = worksheet.Columns[col];
                if (!column.Hidden)
                {
                    rangeUnion = worksheet.Union(rangeUnion, column);
                }
            }
            // Null when every column is hidden, and then nothing is fitted.
            rangeUnion?.EntireColumn.AutoFit();

            return Task.CompletedTask;
        }
    }
}
