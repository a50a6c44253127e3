// Stand-in for the cell collection of the paid spreadsheet library Aspose.Cells, which is never
// used here: the cells, rows, column widths and merged areas of a worksheet, with zero-based
// indexes.
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Cells
{
    /// <summary>
    /// The cells of a worksheet.
    /// </summary>
    public class Cells
    {
        private readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();

        internal Cells(Worksheet worksheet)
        {
            this.Worksheet = worksheet;
        }

        /// <summary>
        /// Gets the cell at a position; a cell the worksheet does not hold yet is created empty.
        /// </summary>
        /// <param name="row">The zero-based row index.</param>
        /// <param name="column">The zero-based column index.</param>
        /// <returns>The cell.</returns>
        public Cell this[int row, int column] => this.Find(row, column) ?? this.Add(row, column, null, null);

        internal Worksheet Worksheet { get; }

        /// <summary>
        /// Gets the rows the worksheet holds, by zero-based index.
        /// </summary>
        internal Dictionary<int, Row> Rows { get; } = new Dictionary<int, Row>();

        /// <summary>
        /// Gets the widths of the columns that have one, by zero-based index; a hidden column has width 0.
        /// </summary>
        internal Dictionary<int, double> ColumnWidths { get; } = new Dictionary<int, double>();

        /// <summary>
        /// Gets or sets the width of the columns that have none of their own, in characters.
        /// </summary>
        internal double DefaultColumnWidth { get; set; } = 8.43;

        /// <summary>
        /// Gets the merged areas.
        /// </summary>
        internal List<CellArea> MergedAreas { get; } = new List<CellArea>();

        /// <summary>
        /// Gets a row, if the worksheet holds it.
        /// </summary>
        /// <param name="row">The zero-based row index.</param>
        /// <returns>The row, or <c>null</c> when the worksheet does not hold it.</returns>
        public Row CheckRow(int row)
        {
            return this.Rows.TryGetValue(row, out Row result) ? result : null;
        }

        /// <summary>
        /// Gets the width of a column, in characters; 0 for a hidden column.
        /// </summary>
        /// <param name="column">The zero-based column index.</param>
        /// <returns>The width.</returns>
        public double GetColumnWidth(int column)
        {
            return this.ColumnWidths.TryGetValue(column, out double width) ? width : this.DefaultColumnWidth;
        }

        internal Cell Find(int row, int column)
        {
            return this.cells.TryGetValue(Key(row, column), out Cell cell) ? cell : null;
        }

        internal Cell Add(int row, int column, object value, string numberFormat)
        {
            var cell = new Cell(this, row, column, value, numberFormat);
            this.cells[Key(row, column)] = cell;
            return cell;
        }

        internal Range MergedRangeOf(int row, int column)
        {
            foreach (CellArea area in this.MergedAreas.Where(a => a.Contains(row, column)))
            {
                return new Range(this.Worksheet, area, null);
            }

            return null;
        }

        private static long Key(int row, int column)
        {
            return ((long)row * CellReference.MaxColumns) + column;
        }
    }
}
