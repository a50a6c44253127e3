// Stand-in for the Windows interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; WindowsClass is the
// in-memory implementation.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The windows of a workbook.
    /// </summary>
    public interface Windows : IEnumerable
    {
        /// <summary>
        /// Gets the window at the provided one-based index.
        /// </summary>
        /// <param name="Index">The one-based index.</param>
        /// <returns>The window.</returns>
        Window this[object Index] { get; }
    }
}
