// Stand-in for a cell range of the paid spreadsheet library Aspose.Cells, which is never used
// here: a rectangular block of the cells of a worksheet, with zero-based indexes.
namespace Aspose.Cells
{
    /// <summary>
    /// A rectangular block of cells.
    /// </summary>
    public class Range
    {
        private readonly CellArea area;

        internal Range(Worksheet worksheet, CellArea area, string name)
        {
            this.Worksheet = worksheet;
            this.area = area;
            this.Name = name;
        }

        /// <summary>
        /// Gets the defined name of the range, or <c>null</c> when it has none.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the worksheet of the range.
        /// </summary>
        public Worksheet Worksheet { get; }

        /// <summary>
        /// Gets the zero-based index of the first row.
        /// </summary>
        public int FirstRow => this.area.FirstRow;

        /// <summary>
        /// Gets the zero-based index of the first column.
        /// </summary>
        public int FirstColumn => this.area.FirstColumn;

        /// <summary>
        /// Gets the number of rows.
        /// </summary>
        public int RowCount => this.area.RowCount;

        /// <summary>
        /// Gets the number of columns.
        /// </summary>
        public int ColumnCount => this.area.ColumnCount;

        /// <summary>
        /// Gets a cell of the range, if the worksheet holds it.
        /// </summary>
        /// <param name="rowOffset">The row offset from the first row.</param>
        /// <param name="columnOffset">The column offset from the first column.</param>
        /// <returns>The cell, or <c>null</c> when it does not exist.</returns>
        public Cell GetCellOrNull(int rowOffset, int columnOffset)
        {
            return this.Worksheet.Cells.Find(this.FirstRow + rowOffset, this.FirstColumn + columnOffset);
        }
    }
}
