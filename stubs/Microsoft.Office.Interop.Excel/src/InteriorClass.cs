// Stand-in for the fill of an Excel range (Microsoft.Office.Interop.Excel). Excel is a host
// program and cannot run here; this class reads the fill of the range's first cell and writes it
// to every cell of the range.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Interior"/>.
    /// </summary>
    public class InteriorClass : Interior
    {
        private readonly RangeClass range;

        internal InteriorClass(RangeClass range)
        {
            this.range = range;
        }

        /// <inheritdoc />
        public dynamic Color
        {
            get => this.range.ReadFormat(f => f.InteriorColor);
            set => this.range.WriteFormat(f => f.InteriorColor = value);
        }
    

        /// <inheritdoc />
        public dynamic ColorIndex
        {
            get => this.range.ReadFormat(f => f.InteriorColorIndex);
            set => this.range.WriteFormat(f => f.InteriorColorIndex = value);
        }
    }
}
