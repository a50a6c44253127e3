// Stand-in for the XlColorIndex enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Special color index values.
    /// </summary>
    public enum XlColorIndex
    {
        /// <summary>
        /// The automatic color.
        /// </summary>
        xlColorIndexAutomatic = -4105,

        /// <summary>
        /// No color.
        /// </summary>
        xlColorIndexNone = -4142,
    }
}
