/*
 * Declares an asynchronous store of cell-reference location descriptions, addressed by workbook
 * name and sheet. Entries can be read as a whole collection for a sheet, added singly or in
 * batches, and deleted. They can be looked up by cell address or by an integer key, each
 * optionally narrowed to a category, and purged per workbook through CleanUpAsync. Subscribers
 * learn of changes through CellReferencesChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    public interface ICellReferenceInfoDataSource
    {
        event EventHandler<CellReferencesChangedEventArgs> CellReferencesChanged;

        Task<CellReferenceLocationInfoCollection> GetLocationInfoCollectionAsync(string bookName, SheetInfo sheetInfo);
        Task<CellReferenceLocationInfoCollection> GetLocationInfoCollectionAsync(string bookName, SheetInfo sheetInfo, LocationCategory cellCategory);
        
        Task<CellReferenceLocationInfo> AddLocationAsync(CellReferenceLocationInfo locationInfo);
        Task<IEnumerable<CellReferenceLocationInfo>> AddLocationsAsync(IEnumerable<CellReferenceLocationInfo> locationInfo);
        /// <summary>
        /// This overload takes and returns CreateCellReferenceArguments of the same T, so a
        /// caller's typed arguments come back in the result.
        /// </summary>
        Task<IEnumerable<CreateCellReferenceArguments<T>>> AddLocationsAsync<T>(IEnumerable<CreateCellReferenceArguments<T>> locationInfo);
        
        Task DeleteLocationAsync(CellReferenceLocationInfo locationInfo);
        Task DeleteLocationsAsync(IEnumerable<CellReferenceLocationInfo> locationInfo);
        
        Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, CellAddress cellAddress);
        Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, int key);
        Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationCategory cellCategory);
        Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, int key, LocationCategory cellCategory);

        Task<bool> ContainsLocationAsync(CellReferenceLocationInfo locationInfo);

        Task CleanUpAsync(string bookName);
    }
}
