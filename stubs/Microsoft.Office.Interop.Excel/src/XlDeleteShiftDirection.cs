// Stand-in for the XlDeleteShiftDirection enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// How the cells move into the place of deleted cells.
    /// </summary>
    public enum XlDeleteShiftDirection
    {
        /// <summary>
        /// The cells to the right move left.
        /// </summary>
        xlShiftToLeft = -4159,

        /// <summary>
        /// The cells below move up.
        /// </summary>
        xlShiftUp = -4162,
    }
}
