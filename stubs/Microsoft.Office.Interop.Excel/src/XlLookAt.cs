// Stand-in for the XlLookAt enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// How much of a cell Range.Find must match.
    /// </summary>
    public enum XlLookAt
    {
        /// <summary>
        /// The whole content of the cell.
        /// </summary>
        xlWhole = 1,

        /// <summary>
        /// Any part of the content of the cell.
        /// </summary>
        xlPart = 2,
    }
}
