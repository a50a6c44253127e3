// Stand-in for the Columns interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; ColumnsClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The columns of a table.
    /// </summary>
    public interface Columns
    {
        /// <summary>
        /// Gets the number of columns: the number of cells of the widest row.
        /// </summary>
        int Count { get; }
    }
}
