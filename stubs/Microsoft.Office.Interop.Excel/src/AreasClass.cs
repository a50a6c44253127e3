// Stand-in for the areas of an Excel range (Microsoft.Office.Interop.Excel). Excel is a host
// program and cannot run here; this class hands out one range per area of the in-memory range.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Areas"/>.
    /// </summary>
    public class AreasClass : Areas
    {
        private readonly RangeClass range;

        internal AreasClass(RangeClass range)
        {
            this.range = range;
        }

        /// <inheritdoc />
        public int Count => this.range.Areas.Count;

        /// <inheritdoc />
        public Range this[int Index] => new RangeClass(this.range.Worksheet, new[] { this.range.Areas[Index - 1] }, RangeKind.Cells);
    }
}
