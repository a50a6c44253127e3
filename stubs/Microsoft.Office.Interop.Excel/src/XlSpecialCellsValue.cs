// Stand-in for the XlSpecialCellsValue enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The kinds of values SpecialCells picks.
    /// </summary>
    public enum XlSpecialCellsValue
    {
        /// <summary>
        /// Numbers.
        /// </summary>
        xlNumbers = 1,

        /// <summary>
        /// Text.
        /// </summary>
        xlTextValues = 2,

        /// <summary>
        /// Logical values.
        /// </summary>
        xlLogical = 4,
    }
}
