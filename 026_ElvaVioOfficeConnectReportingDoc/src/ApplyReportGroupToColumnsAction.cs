/*
 * Lays out a report group across new worksheet columns. CreateLocations inserts as many columns as
 * the apply input's TotalCount, starting from the column of the start cell, and creates one
 * location in row 0 of each new column.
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
    public class ApplyReportGroupToColumnsAction : ApplyReportGroupAction
    {
        public ApplyReportGroupToColumnsAction(IWorkbookClient workbookClient,
            DocumentManager documentManager,
            ReportGroupInputToAction input, DataInstance dataInstance, DateTime reportDate,
            IApplicationSettings applicationSettings) : base(
            workbookClient,
            documentManager, input, dataInstance, reportDate, applicationSettings)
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

            // Example: a start cell in column 5 with TotalCount 3 calls InsertColumns(4, 3) and
            // creates locations at columns 5, 6 and 7 of row 0.
            int columnIndex = dataToApply.StartLocation.GetCellAddress().Column;
            int columnCount = dataToApply.BaseApplyActionInput.TotalCount;
            WorksheetClient.InsertColumns(columnIndex - 1, columnCount);
            string bookName = WorkbookClient.FullName;
            var sheetInfo = new SheetInfo(sheet.Id);
            var newLocations =
                Enumerable.Range(columnIndex, columnCount)
                    .Select(i => new CreateLocationArguments(
                        LocationHelper.GetLocationInfo(bookName, sheetInfo,
                            new CellAddress(0, i))));
            // The projection is lazy; the base class enumerates it once with AddRange.
            return WorkbookClient.LocationManager.CreateLocations(newLocations).Select(r => r.Location);
        }
    }
}
