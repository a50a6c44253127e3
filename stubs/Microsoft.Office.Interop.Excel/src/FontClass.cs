// Stand-in for the font of an Excel range (Microsoft.Office.Interop.Excel). Excel is a host
// program and cannot run here; this class reads the font settings of the range's first cell and
// writes them to every cell of the range.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Font"/>.
    /// </summary>
    public class FontClass : Font
    {
        private readonly RangeClass range;

        internal FontClass(RangeClass range)
        {
            this.range = range;
        }

        /// <inheritdoc />
        public dynamic Bold
        {
            get => this.range.ReadFormat(f => f.Bold);
            set => this.range.WriteFormat(f => f.Bold = value);
        }

        /// <inheritdoc />
        public dynamic Italic
        {
            get => this.range.ReadFormat(f => f.Italic);
            set => this.range.WriteFormat(f => f.Italic = value);
        }

        /// <inheritdoc />
        public dynamic Color
        {
            get => this.range.ReadFormat(f => f.FontColor);
            set => this.range.WriteFormat(f => f.FontColor = value);
        }

        /// <inheritdoc />
        public dynamic Size
        {
            get => this.range.ReadFormat(f => f.FontSize);
            set => this.range.WriteFormat(f => f.FontSize = value);
        }
    

        /// <inheritdoc />
        public dynamic ColorIndex
        {
            get => this.range.ReadFormat(f => f.FontColorIndex);
            set => this.range.WriteFormat(f => f.FontColorIndex = value);
        }
    }
}
