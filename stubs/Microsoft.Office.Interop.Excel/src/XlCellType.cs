// Stand-in for the XlCellType enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// What Range.SpecialCells finds.
    /// </summary>
    public enum XlCellType
    {
        /// <summary>
        /// Formula cells.
        /// </summary>
        xlCellTypeFormulas = -4123,

        /// <summary>
        /// Cells that hold a constant.
        /// </summary>
        xlCellTypeConstants = 2,

        /// <summary>
        /// Cells in rows and columns that are not hidden.
        /// </summary>
        xlCellTypeVisible = 12,
    }
}
