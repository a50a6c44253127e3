// Stand-in for a cell of a Word table (Microsoft.Office.Interop.Word). Word is a host program and
// cannot run here; this class is a cell of an in-memory TableClass.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Cell"/>.
    /// </summary>
    public class CellClass : Cell
    {
        private readonly DocumentClass document;
        private readonly TrackedSpan span;

        private readonly TableClass table;
        private readonly int row;

        internal CellClass(TableClass table, int row, TrackedSpan span, int columnIndex)
        {
            this.table = table;
            this.row = row;
            this.document = table.Document;
            this.span = span;
            this.ColumnIndex = columnIndex;
        }

        /// <summary>
        /// Gets the width of the cell: the cells of the stand-in are never merged, so each is one
        /// column of the table wide.
        /// </summary>
        public float Width => this.table.ColumnWidth;

        /// <inheritdoc />
        public Row Row => new RowClass(this.table, this.row);

        /// <inheritdoc />
        public Range Range => new RangeClass(this.document, this.span.Start, this.span.End);

        /// <inheritdoc />
        public int ColumnIndex { get; }
    }
}
