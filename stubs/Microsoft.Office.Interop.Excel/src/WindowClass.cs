// Stand-in for a window of an Excel workbook (Microsoft.Office.Interop.Excel). Excel is a host
// program and cannot run here; the in-memory model shows no window.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Window"/>.
    /// </summary>
    public partial class WindowClass : Window
    {
        /// <summary>
        /// The last number given to a window as its handle.
        /// </summary>
        private static int lastHandle = 0x10000;

        private readonly WorkbookClass workbook;

        internal WindowClass(WorkbookClass workbook)
        {
            this.workbook = workbook;
        }

        /// <inheritdoc />
        /// <remarks>
        /// The in-memory model makes no native window: the handle is a number that tells the windows
        /// apart (as the handles of Excel's workbook windows do), until the host program that shows
        /// the window gives it the handle of its native window.
        /// </remarks>
        public int Hwnd { get; set; } = System.Threading.Interlocked.Increment(ref lastHandle);

        /// <inheritdoc />
        public dynamic Selection => this.workbook.ActiveSheet.Selection;

        /// <inheritdoc />
        public dynamic Activate()
        {
            this.workbook.ApplicationClass.ActivateWorkbook(this.workbook);
            return true;
        }
    }
}
