/*
 * Opens a cell explorer result's URI with the system's default handler when the lookup succeeded.
 * Failed results are ignored without any message.
 */
using System;
using System.Diagnostics;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    public class CellExplorerClient : ICellExplorerClient
    {
        #region ICellExplorerClient Members

        public void ShowCellExplorer(CellExplorerResult result)
        {
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            if (result.Success)
            {
                // With a URL string, Process.Start hands the address to the shell, which normally
                // opens the default browser.
                Process.Start(result.Uri.AbsoluteUri);
            }
        }

        #endregion
    }
}
