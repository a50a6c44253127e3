// Stand-in for the XlSheetVisibility enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Whether a worksheet is shown.
    /// </summary>
    public enum XlSheetVisibility
    {
        /// <summary>
        /// Shown.
        /// </summary>
        xlSheetVisible = -1,

        /// <summary>
        /// Hidden, the user can show it.
        /// </summary>
        xlSheetHidden = 0,

        /// <summary>
        /// Hidden, only code can show it.
        /// </summary>
        xlSheetVeryHidden = 2,
    }
}
