// Stand-in for the XlDirection enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The direction in which Range.End moves.
    /// </summary>
    public enum XlDirection
    {
        /// <summary>
        /// Up.
        /// </summary>
        xlUp = -4162,
    }
}
