// Stand-in for the Table interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; TableClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A table.
    /// </summary>
    public interface Table
    {
        /// <summary>
        /// Gets the range of the table.
        /// </summary>
        Range Range { get; }

        /// <summary>
        /// Gets the rows of the table.
        /// </summary>
        Rows Rows { get; }

        /// <summary>
        /// Gets the columns of the table.
        /// </summary>
        Columns Columns { get; }

        /// <summary>
        /// Selects the table.
        /// </summary>
        void Select();

        /// <summary>
        /// Deletes the table and its text.
        /// </summary>
        void Delete();

        /// <summary>
        /// Sets how the table fits its content.
        /// </summary>
        /// <param name="Behavior">The behaviour.</param>
        void AutoFitBehavior(WdAutoFitBehavior Behavior);
    }
}
