// Stand-in for the Filters interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; AutoFilterClass
// keeps the filters in memory.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The filters of an autofilter, in the order of its columns.
    /// </summary>
    public interface Filters : IEnumerable
    {
        /// <summary>
        /// Gets the number of filters.
        /// </summary>
        int Count { get; }
    }
}
