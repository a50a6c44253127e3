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
        public IEnumerator GetEnumerator()
        {
            return Enumerable.Range(1, this.Count).Select(i => this[i]).GetEnumerator();
        }
    }
}
