// Stand-in for the XlYesNoGuess enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Whether the first row (or column) of a sort is a header.
    /// </summary>
    public enum XlYesNoGuess
    {
        /// <summary>
        /// It is a header.
        /// </summary>
        xlYes = 1,

        /// <summary>
        /// It is data.
        /// </summary>
        xlNo = 2,
    }
}
