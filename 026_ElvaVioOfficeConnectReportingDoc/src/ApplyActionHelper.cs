/*
 * Inserts one row into a worksheet before an apply aimed at a column header. It does so only when
 * the report part found at a fixed cell of the sheet carries criteria. Each argument is checked
 * first, and all lookups go through the async location manager.
 */
using System;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

#pragma warning disable 1998

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public static class ApplyActionHelper
    {
        public static async Task ConditionallyInsertRowAsync(ILocationManagerAsync locationManager, string bookName,
            Sheet sheet, ILocationInfo locationInfo, IWorksheetClientAsync worksheetClient)
        {
            if (string.IsNullOrEmpty(bookName))
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            if (sheet == null)
                throw new ArgumentNullException(nameof(sheet));
            if (worksheetClient == null)
                throw new ArgumentNullException(nameof(worksheetClient));
            if (locationInfo == null)
                throw new ArgumentNullException(nameof(locationInfo));
            if (locationManager == null)
                throw new ArgumentNullException(nameof(locationManager));

            // IsColumn is tested first, so the location lookup only happens for column-header
            // targets.
            if (IsColumn(locationInfo) && await DoesCriteriaExistsOnStaticTextRow(bookName, sheet, locationManager).ConfigureAwait(false))
            {
                // The arguments 1 and 1 go to InsertRowsAsync as given.
                await worksheetClient.InsertRowsAsync(1, 1).ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Resolves the location at row 2, column 0 of the sheet and reports whether the part there
        /// has criteria. The result is false when the sheet has no report definition or no part is
        /// found at that cell.
        /// </summary>
        private static async Task<bool> DoesCriteriaExistsOnStaticTextRow(string bookName, Sheet sheet, ILocationManagerAsync locationManager)
        {
            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            var part = sheetDefinition?.GetPart(await LocationHelper
                .GetLocationAsync(locationManager, bookName, sheet.Id, 2, 0)
                .ConfigureAwait(false));
            return part?.HasCriteria ?? false;
        }

        /// <summary>
        /// True only for a cell in row 0 past column 0. For example, (0, 3) is true, (0, 0) is
        /// false, and (2, 3) is false.
        /// </summary>
        private static bool IsColumn(ILocationInfo locationInfo)
        {
            var address = LocationHelper.GetCellAddress(locationInfo);
            return address.Row == 0 && address.Column > 0;
        }
    }
}
