// Stand-in for the XlSortOrientation enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// What a sort moves.
    /// </summary>
    public enum XlSortOrientation
    {
        /// <summary>
        /// The columns are sorted (left to right).
        /// </summary>
        xlSortRows = 2,

        /// <summary>
        /// The rows are sorted (top to bottom).
        /// </summary>
        xlSortColumns = 1,
    }
}
