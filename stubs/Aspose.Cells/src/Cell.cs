// Stand-in for a cell of the paid spreadsheet library Aspose.Cells, which is never used here: a
// cell read from the workbook file, with its value and its number format.
namespace Aspose.Cells
{
    /// <summary>
    /// A cell of a worksheet.
    /// </summary>
    public class Cell
    {
        private readonly Cells cells;
        private readonly object value;
        private readonly string numberFormat;

        internal Cell(Cells cells, int row, int column, object value, string numberFormat)
        {
            this.cells = cells;
            this.Row = row;
            this.Column = column;
            this.value = value;
            this.numberFormat = numberFormat;
        }

        /// <summary>
        /// Gets the value of the cell as it is shown, formatted with its number format; empty when the cell has no value.
        /// </summary>
        public string StringValue => NumberFormat.Format(this.value, this.numberFormat);

        internal int Row { get; }

        internal int Column { get; }

        /// <summary>
        /// Gets the merged area the cell belongs to.
        /// </summary>
        /// <returns>The merged area, or <c>null</c> when the cell is not merged.</returns>
        public Range GetMergedRange()
        {
            return this.cells.MergedRangeOf(this.Row, this.Column);
        }
    }
}
