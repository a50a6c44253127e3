using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// A rectangle of cells from its first to its last row and column, both included.
    /// </summary>
    public class RangeInfo
    {
        public RangeInfo(int startRow, int startColumn, int endRow, int endColumn)
        {
            this.StartRow = startRow;
            this.StartColumn = startColumn;
            this.EndRow = endRow;
            this.EndColumn = endColumn;
        }

        public int StartRow { get; }

        public int StartColumn { get; }

        public int EndRow { get; }

        public int EndColumn { get; }

        public int RowCount => this.EndRow - this.StartRow + 1;

        public int ColumnCount => this.EndColumn - this.StartColumn + 1;

        public int CellCount => this.IsEmpty ? 0 : this.RowCount * this.ColumnCount;

        /// <summary>
        /// True when the range holds no cell: it starts outside the sheet or ends before it starts.
        /// </summary>
        public bool IsEmpty => this.StartRow < 1 || this.StartColumn < 1 || this.EndRow < this.StartRow || this.EndColumn < this.StartColumn;

        public bool IsInRange(CellAddress cellAddress)
        {
            return cellAddress.Row >= this.StartRow && cellAddress.Row <= this.EndRow
                && cellAddress.Column >= this.StartColumn && cellAddress.Column <= this.EndColumn;
        }

        /// <summary>
        /// True when the range is a single cell, which Excel reads and writes as a scalar, not an
        /// array.
        /// </summary>
        public bool IsSingleCellUpdate()
        {
            return this.CellCount == 1;
        }
    }
}
