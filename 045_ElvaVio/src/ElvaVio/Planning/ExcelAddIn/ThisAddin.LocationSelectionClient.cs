namespace ElvaVio.Planning.ExcelAddIn
{
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using Microsoft.Office.Interop.Excel;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Common;

    /// <summary>
    /// Moves the Excel selection to a named sheet and optionally a cell, row or column.
    /// </summary>
    public class LocationSelectionClient : ILocationSelectionClient
    {
        private readonly Application application;
        public LocationSelectionClient(Microsoft.Office.Interop.Excel.Application application)
        {
            this.application = application ?? throw new ArgumentNullException("application");
        }
        public void SelectLocation(string sheet)
        {
            SelectLocation(sheet, CellAddress.Empty);
        }


        // Select the sheet and cell location for the user
        public void SelectLocation(string sheet, CellAddress address)
        {
            try
            {
                // Returns without action when no workbook is open.
                Worksheet selectedSheet = application.ActiveWorkbook?.Sheets[sheet];

                if (selectedSheet == null)
                {
                    // We shouldn't get into this state since the sheet selected should exist.
                    return;
                }

                selectedSheet.Select(Type.Missing);

                // An empty address selects only the sheet.
                if (!address.IsEmpty)
                {
                    var range = GetRange(selectedSheet, address);
                    range?.Select();
                }

            }
            catch (COMException e) when (e.HResult == -2147352565)
            {
                // Selecting a cell that doesn't exist in the current sheet we just print the error to log.
                Logger.LogException(e, String.Format(CultureInfo.InvariantCulture, "Couldn't select the sheet with name '{0}'.", sheet));
                return;
            }
        }

        // Select the cell location on the planning sheet with the key
        public void SelectLocation(Guid sheetKey, CellAddress address)
        {
            AdaptiveSheet sheet = Globals.ThisAddIn?.WorksheetController?.GetAdaptiveSheet(sheetKey.ToString());
            if (sheet?.m_Sheet != null)
            {
                SelectLocation(sheet.m_Sheet.Name, address);
            }
        }

        private static Range GetRange(Microsoft.Office.Interop.Excel.Worksheet sheet, CellAddress address)
        {
            try
            {
                // Select the column or row if either is 0
                if (address.Row == 0)
                {
                    return sheet.Columns[address.Column];
                }
                if (address.Column == 0)
                {
                    return sheet.Rows[address.Row];
                }
                return sheet.Cells[address.Row, address.Column];
            }
            catch (COMException e) when (e.HResult == (int)ComHResult.RPC_E_SERVERCALL_RETRYLATER)
            {
                // This error seems to happen if the user is editing or renaming a sheet - we drop the current selection instead.
                Logger.LogException(e, String.Format(CultureInfo.InvariantCulture, "Couldn't get the range for address:{0}.", address));
                return null;
            }
     
        }
    }
}
