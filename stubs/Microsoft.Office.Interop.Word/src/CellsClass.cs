// Stand-in for the cells of a Word table row (Microsoft.Office.Interop.Word). Word is a host
// program and cannot run here; this class reads the cells of a row of an in-memory TableClass.
using System.Collections;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Cells"/>.
    /// </summary>
    public class CellsClass : Cells
    {
        private readonly TableClass table;
        private readonly int row;

        internal CellsClass(TableClass table, int row)
        {
            this.table = table;
            this.row = row;
        }

        /// <inheritdoc />
        public int Count => this.table.RowList[this.row].Cells.Count;

        /// <inheritdoc />
        public Cell this[int Index] => new CellClass(this.table, this.row, this.table.RowList[this.row].Cells[Index - 1], Index);

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return Enumerable.Range(1, this.Count).Select(i => this[i]).GetEnumerator();
        }
    }
}
