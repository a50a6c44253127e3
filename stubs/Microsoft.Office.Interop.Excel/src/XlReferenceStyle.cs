// Stand-in for the XlReferenceStyle enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The style of a cell reference.
    /// </summary>
    public enum XlReferenceStyle
    {
        /// <summary>
        /// A1 style: column letters and row numbers.
        /// </summary>
        xlA1 = 1,
    }
}
