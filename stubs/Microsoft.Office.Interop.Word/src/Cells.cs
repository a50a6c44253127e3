// Stand-in for the Cells interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; CellsClass is the
// in-memory implementation. Only the members the code calls are declared.
using System.Collections;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The cells of a table row.
    /// </summary>
    public interface Cells : IEnumerable
    {
        /// <summary>
        /// Gets the number of cells.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets a cell.
        /// </summary>
        /// <param name="Index">The one-based index.</param>
        /// <returns>The cell.</returns>
        Cell this[int Index] { get; }
    }
}
