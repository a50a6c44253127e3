// Stand-in for the WdSelectionType enumeration of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here. Only the members the
// code uses are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The kinds of selection.
    /// </summary>
    public enum WdSelectionType
    {
        /// <summary>
        /// An insertion point: nothing is selected.
        /// </summary>
        wdSelectionIP = 1,
        /// <summary>
        /// A block of text.
        /// </summary>
        wdSelectionNormal = 2,
        /// <summary>
        /// A column of a table.
        /// </summary>
        wdSelectionColumn = 5,
    }
}
