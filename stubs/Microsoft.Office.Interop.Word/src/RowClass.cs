// Stand-in for a row of a Word table (Microsoft.Office.Interop.Word). Word is a host program and
// cannot run here; this class is a row of an in-memory TableClass.
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Row"/>.
    /// </summary>
    public class RowClass : Row
    {
        private readonly TableClass table;
        private readonly int index;

        internal RowClass(TableClass table, int index)
        {
            this.table = table;
            this.index = index;
            _ = table.RowList[index];
        }

        /// <inheritdoc />
        public Range Range
        {
            get
            {
                var row = this.table.RowList[this.index];
                return new RangeClass(this.table.Document, (row.Cells.FirstOrDefault() ?? row.Mark).Start, row.Mark.End);
            }
        }

        /// <inheritdoc />
        public Cells Cells => new CellsClass(this.table, this.index);

        /// <summary>
        /// Gets the 0-based index of the row in its table.
        /// </summary>
        internal int Index => this.index;
    }
}
