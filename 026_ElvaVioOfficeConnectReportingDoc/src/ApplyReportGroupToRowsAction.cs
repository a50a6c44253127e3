/*
 * Lays out a report group down new worksheet rows. CreateLocations inserts as many rows as the
 * apply input's TotalCount, starting from the row of the start cell, and creates one location in
 * column 0 of each new row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class ApplyReportGroupToRowsAction : ApplyReportGroupAction
    {
        public ApplyReportGroupToRowsAction(IWorkbookClient workbookClient,
            DocumentManager documentManager,
            ReportGroupInputToAction input,
            DataInstance dataInstance, DateTime reportDate, IApplicationSettings applicationSettings) :
            base(workbookClient, documentManager, input, dataInstance, reportDate, applicationSettings)
        {
        }

        protected override IEnumerable<Location> CreateLocations(ReportGroupInputToAction dataToApply, Sheet sheet)
        {
            if (dataToApply == null)
            {
                throw new ArgumentNullException(nameof(dataToApply));
            }

            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            // Example: a start cell in row 10 with TotalCount 4 calls InsertRows(9, 4) and creates
            // locations at rows 10 through 13 of column 0.
            int rowIndex = dataToApply.StartLocation.GetCellAddress().Row;
            int rowCount = dataToApply.BaseApplyActionInput.TotalCount;
            WorksheetClient.InsertRows(rowIndex - 1, rowCount);
            string bookName = WorkbookClient.FullName;
            var sheetInfo = new SheetInfo(sheet.Id);
            // Each location sits in column 0 of its row, giving exactly one location per inserted
            // row.
            var newLocations =
                Enumerable.Range(rowIndex, rowCount)
                    .Select(i => new CreateLocationArguments(
                        LocationHelper.GetLocationInfo(bookName, sheetInfo,
                            new CellAddress(i, 0))));
            // The projection is lazy; the base class enumerates it once with AddRange.
            return WorkbookClient.LocationManager.CreateLocations(newLocations).Select(r => r.Location);
        }
    }
}
