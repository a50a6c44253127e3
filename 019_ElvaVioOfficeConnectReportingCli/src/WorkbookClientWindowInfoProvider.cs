/*
 * Adapts a workbook client to the window-info interface. The constructor rejects a null client,
 * and each read of WindowHandle asks that client for its current handle instead of caching one.
 */
using System;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    public class WorkbookClientWindowInfoProvider : IWindowInfoProvider
    {
        private readonly IWorkbookClient workbookClient;
        public WorkbookClientWindowInfoProvider(IWorkbookClient workbookClient)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
        }

        public IntPtr WindowHandle => workbookClient.WindowHandle;
    }
}
