// Stand-in for the XlSearchDirection enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The direction in which Range.Find searches.
    /// </summary>
    public enum XlSearchDirection
    {
        /// <summary>
        /// The next matching cell.
        /// </summary>
        xlNext = 1,
    }
}
