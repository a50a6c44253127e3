// Part of the stand-in for the paid spreadsheet library Aspose.Cells, which is never used here: a
// rectangular block of cells, with zero-based indexes.
namespace Aspose.Cells
{
    /// <summary>
    /// A rectangular block of cells.
    /// </summary>
    internal struct CellArea
    {
        public CellArea(int firstRow, int firstColumn, int rowCount, int columnCount)
        {
            this.FirstRow = firstRow;
            this.FirstColumn = firstColumn;
            this.RowCount = rowCount;
            this.ColumnCount = columnCount;
        }

        public int FirstRow { get; }

        public int FirstColumn { get; }

        public int RowCount { get; }

        public int ColumnCount { get; }

        public bool Contains(int row, int column)
        {
            return row >= this.FirstRow && row < this.FirstRow + this.RowCount && column >= this.FirstColumn && column < this.FirstColumn + this.ColumnCount;
        }
    }
}
