namespace ElvaVio.OfficeConnect.Clients.Excel.Vsto
{
    using System;
    using ElvaVio.Common.Windows;
    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// The main window of the Excel application: the parent of the add-in's dialogs. It watches
    /// the window and tells when Excel destroys it (Excel recreates its main window, for example
    /// when the last workbook closes), so that the owner can attach to the new one.
    /// </summary>
    public sealed class ExcelApplicationWindow : IWindowInfoProvider, IDisposable
    {
        /// <summary>
        /// The message a window receives when it is destroyed.
        /// </summary>
        private const int WM_DESTROY = 0x0002;

        private readonly NativeWindowEx nativeWindow;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelApplicationWindow"/> class.
        /// </summary>
        /// <param name="application">The Excel application.</param>
        /// <param name="subclassId">The id of the window subclass, unique per add-in.</param>
        public ExcelApplicationWindow(_Application application, int subclassId)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            this.WindowHandle = new IntPtr(application.Hwnd);

            // A handle of 0 is no window (an Excel without a main window): there is nothing to watch.
            if (this.WindowHandle != IntPtr.Zero)
            {
                this.nativeWindow = new NativeWindowEx(new IntPtr(subclassId), this.WindowHandle, this.SubclassProc);
            }
        }

        /// <summary>
        /// Occurs when the window is destroyed.
        /// </summary>
        public event EventHandler Destroyed;

        /// <inheritdoc />
        public IntPtr WindowHandle { get; }

        /// <inheritdoc />
        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            this.nativeWindow?.Dispose();
        }

        private int SubclassProc(IntPtr hWnd, IntPtr msg, IntPtr wParam, IntPtr lParam, IntPtr uIdSubclass, IntPtr dwRefData)
        {
            if (msg.ToInt32() == WM_DESTROY)
            {
                this.Destroyed?.Invoke(this, EventArgs.Empty);
            }

            return 0;
        }
    }
}
