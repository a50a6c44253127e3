// Stand-in for the Areas interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; AreasClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The rectangular areas of a range.
    /// </summary>
    public interface Areas
    {
        /// <summary>
        /// Gets the number of areas.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the area at the one-based index.
        /// </summary>
        /// <param name="Index">The one-based index.</param>
        /// <returns>The area.</returns>
        Range this[int Index] { get; }
    }
}
