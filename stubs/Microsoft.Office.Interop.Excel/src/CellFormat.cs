// Part of the in-memory stand-in for Excel (Microsoft.Office.Interop.Excel), a host program that
// cannot run here: the formatting, note and validation of one cell. There is no rendering: the
// settings are only kept, so that they can be read back.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The settings of a formatted cell; a cell without an entry has Excel's defaults.
    /// </summary>
    internal sealed class CellFormat
    {
        public object NumberFormat { get; set; } = "General";

        public object Style { get; set; } = "Normal";

        public object Bold { get; set; } = false;

        public object Italic { get; set; } = false;

        public object FontColor { get; set; } = 0;

        public object FontSize { get; set; } = 11d;

        public object InteriorColor { get; set; } = 16777215;

        /// <summary>
        /// Gets or sets the text of the cell's note, or <c>null</c> when it has none.
        /// </summary>
        /// <summary>
        /// Gets or sets the palette index of the fill color.
        /// </summary>
        public object InteriorColorIndex { get; set; } = (int)XlColorIndex.xlColorIndexNone;

        /// <summary>
        /// Gets or sets the palette index of the font color.
        /// </summary>
        public object FontColorIndex { get; set; } = (int)XlColorIndex.xlColorIndexAutomatic;

        /// <summary>
        /// Gets or sets the indent level.
        /// </summary>
        public object IndentLevel { get; set; } = 0;

        public string Comment { get; set; }

        public bool HasValidation { get; set; }

        /// <summary>
        /// Gets a copy with the formatting but without the note and validation.
        /// </summary>
        public CellFormat CopyFormatting()
        {
            return new CellFormat
            {
                NumberFormat = this.NumberFormat,
                Style = this.Style,
                Bold = this.Bold,
                Italic = this.Italic,
                FontColor = this.FontColor,
                FontSize = this.FontSize,
                InteriorColor = this.InteriorColor,
                InteriorColorIndex = this.InteriorColorIndex,
                FontColorIndex = this.FontColorIndex,
                IndentLevel = this.IndentLevel,
            };
        }
    }
}
