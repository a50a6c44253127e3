// Stand-in for a window of an Excel workbook (Microsoft.Office.Interop.Excel). Excel is a host
// program and cannot run here; the in-memory model shows no window.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Window"/>.
    /// </summary>
    public class WindowClass : Window
    {
        private readonly WorkbookClass workbook;

        internal WindowClass(WorkbookClass workbook)
        {
            this.workbook = workbook;
        }

        /// <inheritdoc />
        /// <remarks>No native window exists, so the handle is 0 (no window).</remarks>
        public int Hwnd => 0;

        /// <inheritdoc />
        public dynamic Selection => this.workbook.ActiveSheet.Selection;

        /// <inheritdoc />
        public dynamic Activate()
        {
            ApplicationClass application = this.workbook.ApplicationClass;
            if (application.ActiveWorkbookClass != this.workbook)
            {
                application.ActiveWorkbookClass = this.workbook;
                application.OnWorkbookActivate(this.workbook);
            }

            return true;
        }
    }
}
