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

        internal CellClass(DocumentClass document, TrackedSpan span, int columnIndex)
        {
            this.document = document;
            this.span = span;
            this.ColumnIndex = columnIndex;
        }

        /// <inheritdoc />
        public Range Range => new RangeClass(this.document, this.span.Start, this.span.End);

        /// <inheritdoc />
        public int ColumnIndex { get; }
    }
}
