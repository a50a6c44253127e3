// Stand-in for the Worksheet interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; WorksheetClass is
// the in-memory implementation.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A worksheet.
    /// </summary>
    public interface Worksheet : _Worksheet, DocEvents_Event
    {
    }
}
