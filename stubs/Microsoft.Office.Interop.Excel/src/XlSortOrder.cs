// Stand-in for the XlSortOrder enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The order of a sort.
    /// </summary>
    public enum XlSortOrder
    {
        /// <summary>
        /// Smallest first.
        /// </summary>
        xlAscending = 1,

        /// <summary>
        /// Largest first.
        /// </summary>
        xlDescending = 2,
    }
}
