// Stand-in for the AutoFilter interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; AutoFilterClass is
// the in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The autofilter of a worksheet.
    /// </summary>
    public interface AutoFilter
    {
        /// <summary>
        /// Gets the filters, one a column of the filtered range.
        /// </summary>
        Filters Filters { get; }

        /// <summary>
        /// Gets the filtered range.
        /// </summary>
        Range Range { get; }

        /// <summary>
        /// Turns every filter off; the autofilter stays.
        /// </summary>
        void ShowAllData();
    }
}
