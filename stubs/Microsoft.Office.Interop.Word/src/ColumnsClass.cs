// Stand-in for the columns of a Word table (Microsoft.Office.Interop.Word). Word is a host program
// and cannot run here; this class counts the columns of an in-memory TableClass.
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Columns"/>.
    /// </summary>
    public class ColumnsClass : Columns
    {
        private readonly TableClass table;

        internal ColumnsClass(TableClass table)
        {
            this.table = table;
        }

        /// <inheritdoc />
        public int Count => this.table.RowList.Count == 0 ? 0 : this.table.RowList.Max(r => r.Cells.Count);
    }
}
