// Stand-in for the XlSortMethod enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// How text is ordered.
    /// </summary>
    public enum XlSortMethod
    {
        /// <summary>
        /// Phonetic order.
        /// </summary>
        xlPinYin = 1,
    }
}
