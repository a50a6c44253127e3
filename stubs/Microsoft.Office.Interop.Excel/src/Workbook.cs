// Stand-in for the Workbook interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; WorkbookClass is
// the in-memory implementation.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A workbook.
    /// </summary>
    public interface Workbook : _Workbook
    {
    }
}
