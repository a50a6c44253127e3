// Stand-in for the XlSortDataOption enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// How numbers stored as text are sorted.
    /// </summary>
    public enum XlSortDataOption
    {
        /// <summary>
        /// Numbers and text apart.
        /// </summary>
        xlSortNormal = 0,
    }
}
