// Stand-in for the Row interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; RowClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A row of a table.
    /// </summary>
    public interface Row
    {
        /// <summary>
        /// Gets the range of the row, up to and including its end-of-row mark.
        /// </summary>
        Range Range { get; }

        /// <summary>
        /// Gets the cells of the row.
        /// </summary>
        Cells Cells { get; }
    }
}
