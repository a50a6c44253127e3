/*
 * Answers, for a given workbook client, whether a refresh may run on the selected range, the
 * selected sheets, the active sheet, a set of locations, or a set of sheets.
 */
using ElvaVio.OfficeConnect.Locations;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Consolidates all of the CanXRefresh methods.
    /// </summary>
    public interface ICanRefreshProvider
    {
        bool CanRefreshSelectedRange(IWorkbookClient workbookClient);

        bool CanRefreshSelectedSheets(IWorkbookClient workbookClient);

        bool CanRefreshActiveSheet(IWorkbookClient workbookClient);

        bool CanRefreshLocations(IWorkbookClient workbookClient, IEnumerable<Location> locations);

        /// <summary>
        /// The two CanRefreshSheets overloads let callers name sheets either by their Guid ids or
        /// by their worksheet clients.
        /// </summary>
        bool CanRefreshSheets(IWorkbookClient workbookClient, IEnumerable<Guid> sheetIds);

        bool CanRefreshSheets(IWorkbookClient workbookClient, IEnumerable<IWorksheetClient> worksheetClients);
    }
}
