// Stand-in for the load options of the paid spreadsheet library Aspose.Cells, which is never used
// here. The workbook is read with DocumentFormat.OpenXml; the code sets no option.
namespace Aspose.Cells
{
    /// <summary>
    /// The options used to load a workbook.
    /// </summary>
    public class LoadOptions
    {
    }
}
