namespace ElvaVio.Planning.ExcelAddIn
{
    using System;
    using ElvaVio.Common.Windows;
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Gives dialogs the Excel main window as their parent.
    /// </summary>
    internal class ExcelWindowInfoProvider : IWindowInfoProvider
    {
        private readonly Excel.Application application;

        public ExcelWindowInfoProvider(Excel.Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
        }

        public IntPtr WindowHandle => new IntPtr(this.application.Hwnd);
    }
}
