// Stand-in for the XlFindLookIn enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// What Range.Find compares with.
    /// </summary>
    public enum XlFindLookIn
    {
        /// <summary>
        /// The formulas of the cells (the values of constant cells).
        /// </summary>
        xlFormulas = -4123,

        /// <summary>
        /// The values of the cells.
        /// </summary>
        xlValues = -4163,
    }
}
