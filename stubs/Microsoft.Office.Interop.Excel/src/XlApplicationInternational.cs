// Stand-in for the XlApplicationInternational enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// An international setting that Application.International returns.
    /// </summary>
    public enum XlApplicationInternational
    {
        /// <summary>
        /// The list separator.
        /// </summary>
        xlListSeparator = 5,
    }
}
