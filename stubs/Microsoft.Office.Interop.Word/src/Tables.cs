// Stand-in for the Tables interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; TablesClass is the
// in-memory implementation. Only the members the code calls are declared.
using System.Collections;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The tables of a range.
    /// </summary>
    public interface Tables : IEnumerable
    {
        /// <summary>
        /// Gets the number of tables.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets a table.
        /// </summary>
        /// <param name="Index">The one-based index.</param>
        /// <returns>The table.</returns>
        Table this[int Index] { get; }
    }
}
