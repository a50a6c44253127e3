// Stand-in for a Word table (Microsoft.Office.Interop.Word). Word is a host program and cannot run
// here; this class is a table of an in-memory DocumentClass: rows of cells whose spans follow the
// edits, each cell and row ending with "\r\a" in the text.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Table"/>.
    /// </summary>
    public class TableClass : Table
    {
        private const float TextWidth = 468f;

        internal TableClass(DocumentClass document)
        {
            this.Document = document;
        }

        /// <inheritdoc />
        public Range Range => new RangeClass(this.Document, this.Start, this.End);

        /// <inheritdoc />
        public Rows Rows => new RowsClass(this);

        /// <inheritdoc />
        public Columns Columns => new ColumnsClass(this);

        internal DocumentClass Document { get; }

        /// <summary>
        /// Gets the rows: the spans of their cells and of their end-of-row mark.
        /// </summary>
        internal List<(List<TrackedSpan> Cells, TrackedSpan Mark)> RowList { get; } = new List<(List<TrackedSpan> Cells, TrackedSpan Mark)>();

        /// <summary>
        /// Gets or sets the alignment of the rows.
        /// </summary>
        internal WdRowAlignment Alignment { get; set; }

        /// <summary>
        /// Gets the width of a column, in points: as in a table Word inserts, the columns share the
        /// width of the text of a page (6.5 inches).
        /// </summary>
        internal float ColumnWidth => TextWidth / System.Math.Max(1, new ColumnsClass(this).Count);

        /// <summary>
        /// Gets the way the table fits its content.
        /// </summary>
        internal WdAutoFitBehavior? FitBehavior { get; private set; }

        internal int Start => this.RowList.Count == 0 ? 0 : (this.RowList[0].Cells.FirstOrDefault() ?? this.RowList[0].Mark).Start;

        internal int End => this.RowList.Count == 0 ? 0 : this.RowList[this.RowList.Count - 1].Mark.End;

        /// <inheritdoc />
        public void Select()
        {
            this.Document.Selection.SetRange(this.Start, this.End);
        }

        /// <inheritdoc />
        public void Delete()
        {
            int start = this.Start, end = this.End;
            this.Document.TableList.Remove(this);
            this.Document.Replace(start, end, string.Empty);
        }

        /// <inheritdoc />
        public void AutoFitBehavior(WdAutoFitBehavior Behavior)
        {
            this.FitBehavior = Behavior;
            this.Document.Saved = false;
        }
    }
}
