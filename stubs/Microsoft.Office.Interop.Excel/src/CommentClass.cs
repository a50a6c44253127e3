// Stand-in for the note of an Excel cell (Microsoft.Office.Interop.Excel). Excel is a host program
// and cannot run here; the note's text is kept with the cell's format in memory.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Comment"/>.
    /// </summary>
    public class CommentClass : Comment, Shape, TextFrame, Characters
    {
        private readonly WorksheetClass worksheet;
        private readonly int row;
        private readonly int column;

        internal CommentClass(WorksheetClass worksheet, int row, int column)
        {
            this.worksheet = worksheet;
            this.row = row;
            this.column = column;
        }

        /// <inheritdoc />
        public string Text(object Text = null, object Start = null, object Overwrite = null)
        {
            return this.worksheet.GetFormat(this.row, this.column)?.Comment ?? string.Empty;
        }

        /// <inheritdoc />
        public void Delete()
        {
            CellFormat format = this.worksheet.GetFormat(this.row, this.column);
            if (format != null)
            {
                format.Comment = null;
            }
        }
    

        /// <inheritdoc />
        /// <remarks>The note is its own shape: the in-memory model draws nothing.</remarks>
        public Shape Shape => this;

        /// <inheritdoc />
        TextFrame Shape.TextFrame => this;

        /// <inheritdoc />
        public bool AutoSize { get; set; }

        /// <inheritdoc />
        Font Characters.Font => this.font ?? (this.font = new NoteFont());

        /// <inheritdoc />
        public Characters Characters(object Start = null, object Length = null)
        {
            return this;
        }

        private NoteFont font;

        /// <summary>
        /// The font of the note's text, kept apart from the font of the cell.
        /// </summary>
        private sealed class NoteFont : Font
        {
            public dynamic Bold { get; set; } = true;

            public dynamic Italic { get; set; } = false;

            public dynamic Color { get; set; } = 0;

            public dynamic Size { get; set; } = 9d;

            public dynamic ColorIndex { get; set; } = (int)XlColorIndex.xlColorIndexAutomatic;
        }
    }
}
