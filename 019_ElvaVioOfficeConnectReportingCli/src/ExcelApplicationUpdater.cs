/*
 * An Excel-specific updater that closes every open workbook before an update and quits Excel on
 * request. It passes a new dialog client to the base class.
 */
using Microsoft.Office.Interop.Excel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.ViewModels;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    public class ExcelApplicationUpdater : ApplicationUpdater
    {
        private readonly Application application;

        public ExcelApplicationUpdater(Application application, ISettingsProvider settingsProvider) : base(new DialogClient(), settingsProvider)
        {
            this.application = application;
        }

        public override void BeforeClose(SimpleCancellationToken cancellationToken)
        {
            foreach (Workbook workbook in application.Workbooks)
            {
                workbook.Close();
            }

            // If a workbook is still active after each one was asked to close, the close is
            // cancelled through the token, when a token was given.
            if (application.ActiveWorkbook != null)
            {
                cancellationToken?.Cancel();
            }
        }

        public override void CloseApplication()
        {
            this.application.Quit();
        }
    }
}
