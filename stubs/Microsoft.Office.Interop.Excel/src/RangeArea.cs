// Part of the in-memory stand-in for Excel (Microsoft.Office.Interop.Excel), a host program that
// cannot run here: one rectangular area of a range.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A rectangular block of cells, by one-based row and column numbers (first &lt;= last).
    /// </summary>
    internal struct RangeArea
    {
        public RangeArea(int row1, int column1, int row2, int column2)
        {
            this.Row1 = row1 < row2 ? row1 : row2;
            this.Column1 = column1 < column2 ? column1 : column2;
            this.Row2 = row1 < row2 ? row2 : row1;
            this.Column2 = column1 < column2 ? column2 : column1;
        }

        public int Row1 { get; }

        public int Column1 { get; }

        public int Row2 { get; }

        public int Column2 { get; }

        public int RowCount => this.Row2 - this.Row1 + 1;

        public int ColumnCount => this.Column2 - this.Column1 + 1;

        /// <summary>
        /// Gets a value indicating whether the area spans every row of the sheet.
        /// </summary>
        public bool IsWholeColumns => this.Row1 == 1 && this.Row2 == A1Reference.MaxRows;

        /// <summary>
        /// Gets a value indicating whether the area spans every column of the sheet.
        /// </summary>
        public bool IsWholeRows => this.Column1 == 1 && this.Column2 == A1Reference.MaxColumns;

        /// <summary>
        /// Gets the block two areas share, or <c>null</c> when they share no cell.
        /// </summary>
        public static RangeArea? Intersect(RangeArea first, RangeArea second)
        {
            int row1 = first.Row1 > second.Row1 ? first.Row1 : second.Row1;
            int column1 = first.Column1 > second.Column1 ? first.Column1 : second.Column1;
            int row2 = first.Row2 < second.Row2 ? first.Row2 : second.Row2;
            int column2 = first.Column2 < second.Column2 ? first.Column2 : second.Column2;
            return row1 <= row2 && column1 <= column2 ? new RangeArea(row1, column1, row2, column2) : (RangeArea?)null;
        }

        public bool Contains(int row, int column)
        {
            return row >= this.Row1 && row <= this.Row2 && column >= this.Column1 && column <= this.Column2;
        }
    }
}
