// Stand-in for the Cell interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; CellClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A cell of a table.
    /// </summary>
    public interface Cell
    {
        /// <summary>
        /// Gets the range of the cell, up to and including its end-of-cell mark.
        /// </summary>
        Range Range { get; }

        /// <summary>
        /// Gets the one-based index of the cell in its row.
        /// </summary>
        int ColumnIndex { get; }

        /// <summary>
        /// Gets the width of the cell, in points.
        /// </summary>
        float Width { get; }

        /// <summary>
        /// Gets the row of the cell.
        /// </summary>
        Row Row { get; }
    }
}
