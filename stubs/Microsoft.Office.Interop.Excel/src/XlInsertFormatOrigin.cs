// Stand-in for the XlInsertFormatOrigin enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Where inserted cells take their format from.
    /// </summary>
    public enum XlInsertFormatOrigin
    {
        /// <summary>
        /// The cells right or below.
        /// </summary>
        xlFormatFromRightOrBelow = 1,
    }
}
