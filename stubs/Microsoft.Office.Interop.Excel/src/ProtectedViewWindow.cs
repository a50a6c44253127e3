// Stand-in for the ProtectedViewWindow interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; the in-memory
// model opens no workbook in protected view, so no instance of it is ever handed out.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A window that shows a workbook in protected view.
    /// </summary>
    public interface ProtectedViewWindow
    {
        /// <summary>
        /// Gets the workbook the window shows.
        /// </summary>
        Workbook Workbook { get; }
    }
}
