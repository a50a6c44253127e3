using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// Splits the cell values of a sheet area into batches of whole rows, each of at most the
    /// given number of cells (at least one row), so that large results are written in parts.
    /// </summary>
    public class CellValueItemBatchAggregator : ICellValueItemAggregator
    {
        private readonly int minRow;
        private readonly int minColumn;
        private readonly int maxRow;
        private readonly int maxColumn;
        private readonly int rowsPerBatch;
        private readonly SortedDictionary<int, List<CellValueItem>> batches = new SortedDictionary<int, List<CellValueItem>>();

        public CellValueItemBatchAggregator(int minRow, int minColumn, int maxRow, int maxColumn, int batchCellCount)
        {
            this.minRow = minRow;
            this.minColumn = minColumn;
            this.maxRow = maxRow;
            this.maxColumn = maxColumn;
            this.rowsPerBatch = Math.Max(1, batchCellCount / Math.Max(1, maxColumn - minColumn + 1));
        }

        public void AddItem(CellValueItem cellValueItem)
        {
            int batch = (cellValueItem.CellAddress.Row - this.minRow) / this.rowsPerBatch;
            if (!this.batches.TryGetValue(batch, out var items))
            {
                items = new List<CellValueItem>();
                this.batches.Add(batch, items);
            }

            items.Add(cellValueItem);
        }

        /// <summary>
        /// Returns the batches that hold values, top to bottom; each range spans the batch's rows
        /// and the area's columns.
        /// </summary>
        public IEnumerable<CellValueItemCollection> GetCellValueItems()
        {
            foreach (var batch in this.batches)
            {
                int startRow = this.minRow + (batch.Key * this.rowsPerBatch);
                int endRow = Math.Min(this.maxRow, startRow + this.rowsPerBatch - 1);
                var collection = new CellValueItemCollection(new RangeInfo(startRow, this.minColumn, endRow, this.maxColumn));
                collection.AddRange(batch.Value);
                yield return collection;
            }
        }
    }
}
