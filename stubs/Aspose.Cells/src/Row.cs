// Stand-in for a worksheet row of the paid spreadsheet library Aspose.Cells, which is never used
// here: a row that the workbook file holds.
namespace Aspose.Cells
{
    /// <summary>
    /// A row of a worksheet.
    /// </summary>
    public class Row
    {
        internal Row(bool isHidden)
        {
            this.IsHidden = isHidden;
        }

        /// <summary>
        /// Gets a value indicating whether the row is hidden.
        /// </summary>
        public bool IsHidden { get; }
    }
}
