/*
 * Holds a sheet, an Excel row and a formula flag. AccountSplitController gets one before inserting
 * or deleting split rows and calls UpdateRow after PopulateRow.
 */
namespace ElvaVio.OfficeConnect.Planning.Sheets.AccountSplit
{
    public class RowSplitHelper
    {
        public RowSplitHelper(Interfaces.ISheet sheet, int row, bool handleFormulas)
        {
            this.Sheet = sheet;
            this.Row = row;
            this.HandleFormulas = handleFormulas;
        }

        public Interfaces.ISheet Sheet { get; }
        public int Row { get; }
        public bool HandleFormulas { get; }

        public virtual void UpdateRow(int row)
        {
        }
    }
}
