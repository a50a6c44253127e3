// Stand-in for the Window interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; WindowClass is the
// in-memory implementation.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A window of a workbook.
    /// </summary>
    public interface Window
    {
        /// <summary>
        /// Gets the native handle of the window.
        /// </summary>
        int Hwnd { get; }

        /// <summary>
        /// Gets the selection of the window's active sheet.
        /// </summary>
        dynamic Selection { get; }

        /// <summary>
        /// Brings the window to the front; its workbook becomes the active workbook.
        /// </summary>
        /// <returns><c>true</c>.</returns>
        dynamic Activate();
    

        /// <summary>
        /// Gets the selected cells of the window.
        /// </summary>
        Range RangeSelection { get; }

        /// <summary>
        /// Gets the selected sheets of the window.
        /// </summary>
        Sheets SelectedSheets { get; }
    }
}
