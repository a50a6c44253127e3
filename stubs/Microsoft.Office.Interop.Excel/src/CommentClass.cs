// Stand-in for the note of an Excel cell (Microsoft.Office.Interop.Excel). Excel is a host program
// and cannot run here; the note's text is kept with the cell's format in memory.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Comment"/>.
    /// </summary>
    public class CommentClass : Comment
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
    }
}
