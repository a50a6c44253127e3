// Stand-in for the XlInsertShiftDirection enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Which way Range.Insert moves the cells.
    /// </summary>
    public enum XlInsertShiftDirection
    {
        /// <summary>
        /// Down.
        /// </summary>
        xlShiftDown = -4121,

        /// <summary>
        /// The cells move to the right.
        /// </summary>
        xlShiftToRight = -4161,
    }
}
