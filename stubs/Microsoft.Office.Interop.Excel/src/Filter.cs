// Stand-in for the Filter interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; FilterClass is the
// in-memory implementation.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The filter of one column of an autofilter.
    /// </summary>
    public interface Filter
    {
        /// <summary>
        /// Gets a value indicating whether the filter is on.
        /// </summary>
        bool On { get; }

        /// <summary>
        /// Gets the first criterion.
        /// </summary>
        dynamic Criteria1 { get; }

        /// <summary>
        /// Gets the second criterion.
        /// </summary>
        dynamic Criteria2 { get; }

        /// <summary>
        /// Gets how the criteria combine.
        /// </summary>
        XlAutoFilterOperator Operator { get; }
    }
}
