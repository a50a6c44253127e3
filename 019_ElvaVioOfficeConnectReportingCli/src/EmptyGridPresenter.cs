/*
 * Writes streamed cell values into an Excel worksheet in batches of up to 300,000 cells. Update
 * tracks the bounding rows and columns of the current batch in shared fields. ProcessBatchUpdate
 * reads those fields on the UI thread to fetch one rectangular range, fill its formula array and
 * write it back in one assignment. Afterwards the used columns are auto-fitted.
 */
using ElvaVio.Common;
using ElvaVio.Common.Office.Excel;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class EmptyGridPresenter : IEmptyGridPresenter
    {
        private const int BatchCellCount = 300000;

        private readonly Excel._Worksheet worksheet;
        private readonly ISpreadsheetApplicationClient applicationClient;
        /// <summary>
        /// These fields hold the bounds of the current batch. The extreme starting values let the
        /// first cell set all four.
        /// </summary>
        private int minRow = int.MaxValue;
        private int maxRow = int.MinValue;
        private int minColumn = int.MaxValue;
        private int maxColumn = int.MinValue;

        internal EmptyGridPresenter(Excel._Worksheet worksheet)
        {
            this.worksheet = worksheet ?? throw new ArgumentNullException("worksheet");
        }

        internal EmptyGridPresenter(Excel._Worksheet worksheet, ISpreadsheetApplicationClient applicationClient) : this(worksheet)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException("applicationClient");
        }

        public void Update(IEnumerable<CellValueItem> cells, CancellationToken cancellationToken)
        {
            if (cells == null)
            {
                throw new ArgumentNullException("cells");
            }

            // With the worksheet-only constructor there is no UI-thread client, so Update writes
            // nothing and skips the auto-fit.
            if (applicationClient == null)
            {
                return;
            }

            var cellCount = 0;
            var batchCells = new List<CellValueItem>();
            foreach (var cell in cells)
            {
                if (cell.CellAddress.Row < minRow)
                {
                    minRow = cell.CellAddress.Row;
                }

                if (cell.CellAddress.Row > maxRow)
                {
                    maxRow = cell.CellAddress.Row;
                }

                if (cell.CellAddress.Column < minColumn)
                {
                    minColumn = cell.CellAddress.Column;
                }

                if (cell.CellAddress.Column > maxColumn)
                {
                    maxColumn = cell.CellAddress.Column;
                }

                batchCells.Add(cell);
                cellCount++;
                // When a batch is full it is written and the bounds are reset. The next range then
                // covers only the next batch's cells, not the union of every batch.
                if (cellCount == BatchCellCount)
                {
                    this.ProcessBatchUpdate(batchCells, cancellationToken);
                    batchCells.Clear();
                    cellCount = 0;
                    minRow = int.MaxValue;
                    minColumn = int.MaxValue;
                    maxRow = int.MinValue;
                    maxColumn = int.MinValue;
                }
            }
            // The remaining cells form a final, smaller batch that uses the bounds gathered since
            // the last reset.
            if (!batchCells.IsNullOrEmpty())
            {
                this.ProcessBatchUpdate(batchCells, cancellationToken);
                batchCells.Clear();
            }
            worksheet.UsedRange.Columns.AutoFit();
        }

        private void ProcessBatchUpdate(IEnumerable<CellValueItem> cells, CancellationToken cancellationToken)
        {
            // Cancellation is checked once per batch. A cancelled batch is dropped, but the loop
            // in Update keeps reading cells and still runs the auto-fit.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (!cells.IsNullOrEmpty())
            {
                applicationClient.ExecuteOnUIThread(() =>
                {
                    var range = worksheet.GetRange(minRow, minColumn, maxRow, maxColumn);
                    object[,] cellRange = range.Formula;
                    foreach (var cell in cells)
                    {
                        // The formula array is 1-based. If a batch starts at row 10, column 3, a
                        // cell at row 12, column 5 lands at index (3, 3). Range cells outside the
                        // batch keep their formulas because the whole range was read first.
                        cellRange.SetValue(cell.CellValue.GetValue<object>(), cell.CellAddress.Row - minRow + 1, cell.CellAddress.Column - minColumn + 1);
                    }

                    range.Formula = cellRange;
                    return true;
                });
            }
        }
    }
}
