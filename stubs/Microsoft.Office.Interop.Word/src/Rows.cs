// Stand-in for the Rows interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; RowsClass is the
// in-memory implementation. Only the members the code calls are declared.
using System.Collections;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The rows of a table.
    /// </summary>
    public interface Rows : IEnumerable
    {
        /// <summary>
        /// Gets the number of rows.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets or sets the alignment of the rows.
        /// </summary>
        WdRowAlignment Alignment { get; set; }

        /// <summary>
        /// Gets a row.
        /// </summary>
        /// <param name="Index">The one-based index.</param>
        /// <returns>The row.</returns>
        Row this[int Index] { get; }

        /// <summary>
        /// Adds an empty row, with as many cells as the row it goes before (or the last row).
        /// </summary>
        /// <param name="BeforeRow">The row the new row goes before; the new row goes last when left out.</param>
        /// <returns>The new row.</returns>
        Row Add(object BeforeRow);
    }
}
