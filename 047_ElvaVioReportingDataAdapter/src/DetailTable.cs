using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// The detail cell of the detail table
    /// </summary>
    public class DetailCell
    {
        /// <summary>
        /// Position of the cell in the table; no range check is made against the table size.
        /// </summary>
        public int Row { get; }
        public int Column { get; }
        public string Value { get; }

        public DetailCell(int row, int column, string value)
        {
            Row = row;
            Column = column;
            Value = value;
        }
    }

    /// <summary>
    /// The detail table returned from the drill through query.
    /// </summary>
    public class DetailTable
    {
        /// <summary>
        /// Stores arguments as given; counts, cells and HasData are not checked against each other.
        /// </summary>
        public DetailTable(int rowCount, int columnCount, IEnumerable<DetailCell> cells, bool hasData)
        {
            RowCount = rowCount;
            ColumnCount = columnCount;
            Cells = cells;
            HasData = hasData;
        }

        /// <summary>
        /// count of rows in detail table
        /// </summary>
        public int RowCount { get; }

        /// <summary>
        /// count of columns in detail table
        /// </summary>
        public int ColumnCount { get; }

        /// <summary>
        /// all the DetailCells in detailTable
        /// </summary>
        public IEnumerable<DetailCell> Cells { get; }
        /// <summary>
        /// Reported by the caller and kept separately from RowCount and Cells.
        /// </summary>
        public bool HasData { get; }
    }
}
