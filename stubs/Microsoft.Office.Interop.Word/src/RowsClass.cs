// Stand-in for the rows of a Word table (Microsoft.Office.Interop.Word). Word is a host program
// and cannot run here; this class reads the rows of an in-memory TableClass.
using System.Collections;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Rows"/>.
    /// </summary>
    public class RowsClass : Rows
    {
        private readonly TableClass table;

        internal RowsClass(TableClass table)
        {
            this.table = table;
        }

        /// <inheritdoc />
        public int Count => this.table.RowList.Count;

        /// <inheritdoc />
        public WdRowAlignment Alignment
        {
            get => this.table.Alignment;
            set
            {
                this.table.Alignment = value;
                this.table.Document.Saved = false;
            }
        }

        /// <inheritdoc />
        public Row this[int Index] => new RowClass(this.table, Index - 1);

        /// <inheritdoc />
        public Row Add(object BeforeRow)
        {
            var rows = this.table.RowList;
            int index = BeforeRow is RowClass before ? before.Index : rows.Count;
            int cellCount = rows.Count == 0 ? 1 : rows[System.Math.Min(index, rows.Count - 1)].Cells.Count;
            int position = index < rows.Count ? (rows[index].Cells.FirstOrDefault() ?? rows[index].Mark).Start : this.table.End;

            string text = string.Concat(Enumerable.Repeat("\r\a", cellCount + 1));
            this.table.Document.Replace(position, position, text);
            if (index < rows.Count)
            {
                // The row the new one goes before begins after the inserted text.
                TrackedSpan first = rows[index].Cells.FirstOrDefault() ?? rows[index].Mark;
                first.Start = position + text.Length;
            }

            var cells = Enumerable.Range(0, cellCount).Select(i => this.table.Document.Track(position + (2 * i), position + (2 * i) + 2)).ToList();
            rows.Insert(index, (cells, this.table.Document.Track(position + (2 * cellCount), position + (2 * cellCount) + 2)));
            return new RowClass(this.table, index);
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return Enumerable.Range(1, this.Count).Select(i => this[i]).GetEnumerator();
        }
    }
}
