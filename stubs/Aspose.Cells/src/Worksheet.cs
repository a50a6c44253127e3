// Stand-in for a worksheet of the paid spreadsheet library Aspose.Cells, which is never used here:
// a sheet of a workbook read with DocumentFormat.OpenXml.
namespace Aspose.Cells
{
    /// <summary>
    /// A worksheet.
    /// </summary>
    public class Worksheet
    {
        internal Worksheet(string name)
        {
            this.Name = name;
            this.Cells = new Cells(this);
        }

        /// <summary>
        /// Gets the name of the worksheet.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the cells of the worksheet.
        /// </summary>
        public Cells Cells { get; }
    }
}
