/*
 * Manages hidden worksheets per book and location category: fetching them, with an overload whose
 * flag controls creation, deleting them and giving their names, plus a default name. It also looks
 * up a nullable region start column for a sheet key and location identity, again with a create
 * flag, and cleans sheet data given the sheet keys to keep.
 */
using ElvaVio.OfficeConnect.Locations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IHiddenSheetClient
    {
        Task<IWorksheetClientAsync> GetHiddenSheetAsync(string bookName, LocationCategory cellCategory);
        Task<IWorksheetClientAsync> GetHiddenSheetAsync(string bookName, LocationCategory cellCategory, bool create);

        string DefaultHiddenSheetName { get; }

        Task DeleteHiddenSheetAsync(string bookName, LocationCategory cellCategory);

        string GetHiddenSheetName(LocationCategory locationCategory);

        Task<int?> GetRegionStartColumnAsync(Guid sheetKey, IWorksheetClientAsync hiddenSheet,
            LocationInfoIdentity identity, bool create);

        Task CleanUpSheetDataAsync(IWorksheetClientAsync hiddenSheet, IEnumerable<Guid> sheetToKeep);
    }
}
