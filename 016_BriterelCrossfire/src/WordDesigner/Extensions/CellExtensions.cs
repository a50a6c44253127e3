using System;
using Microsoft.Office.Interop.Word;

namespace Briterel.Crossfire.WordDesigner.Extensions
{
    /// <summary>
    /// Extension methods for the cells of Word tables.
    /// </summary>
    public static class CellExtensions
    {
        /// <summary>
        /// Gets the column of the table's grid where the cell begins, as the tagging counts columns.
        /// In a row with merged cells, the cell's own <see cref="Cell.ColumnIndex"/> counts the cells
        /// before it; this index counts the columns, found by the left edge of the cell against the
        /// cells of the table's first (full) row.
        /// </summary>
        /// <returns>The 1-based column index.</returns>
        public static int TaggingColumnIndex(this Cell cell)
        {
            float left = 0;
            foreach (Cell rowCell in cell.Row.Cells)
            {
                if (rowCell.ColumnIndex >= cell.ColumnIndex)
                {
                    break;
                }

                left += rowCell.Width;
            }

            float columnLeft = 0;
            foreach (Cell gridCell in cell.Row.Range.Tables[1].Rows[1].Cells)
            {
                // Widths are in points; half a point covers the rounding of Word.
                if (Math.Abs(columnLeft - left) < 0.5f)
                {
                    return gridCell.ColumnIndex;
                }

                columnLeft += gridCell.Width;
            }

            return cell.ColumnIndex;
        }
    }
}
