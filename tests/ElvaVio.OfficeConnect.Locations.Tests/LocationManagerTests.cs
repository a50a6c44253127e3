/*
 * Tests that LocationManager stores cell references in an ICellReferenceInfoDataSource, finds them
 * by address or by key, follows a reference when rows are inserted above it, and creates several
 * at once. InMemoryCellReferenceDataSource keeps references in a list, gives keys from a counter,
 * filters by book, sheet and optional category, and raises CellReferencesChanged from InsertRows.
 * The first test runs with and without the manager's cache; with one, the cache is cleared after
 * the insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using Xunit;

namespace ElvaVio.OfficeConnect.Locations.Tests
{
    public class LocationManagerTests
    {
        private static readonly SheetInfo Sheet = new SheetInfo(Guid.NewGuid(), 1, "Sheet1");

        /// <summary>
        /// Runs once with a cache from CreateCache and once with a null cache.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StoredLocation_IsFoundByAddressAndFollowsItsCellByKey(bool useCache)
        {
            var dataSource = new InMemoryCellReferenceDataSource();
            var manager = new LocationManager(dataSource);
            var cache = useCache ? manager.CreateCache() : null;
            var cellInfo = LocationHelper.GetLocationInfo("Book1", Sheet, new CellAddress(4, 2));

            // Before anything is stored, a lookup without create gives a location whose info is
            // not a stored cell reference.
            Assert.IsNotType<CellReferenceLocationInfo>(manager.GetLocation(cellInfo, false, cache).LocationInfo);
            // With create set, a reference is stored, and a later plain lookup returns an equal
            // location.
            var created = manager.GetLocation(cellInfo, true, cache);
            Assert.Equal(created, manager.GetLocation(cellInfo, false, cache));
            Assert.True(manager.ContainsLocation(new[] { cellInfo }));

            dataSource.InsertRows(2, 3);                 // the cell is now at 7:2
            // With a null cache the ?. skips the call.
            cache?.Clear();

            // Looking up by the stored reference info, which holds the key, finds the reference at
            // its moved place 7:2.
            var moved = manager.GetLocation(LocationHelper.GetLocationInfo("Book1", Sheet, created.LocationInfo), false, cache);
            Assert.Equal(new CellAddress(7, 2), moved.GetCellAddress());
            // The old address 4:2 no longer has a stored reference.
            Assert.IsNotType<CellReferenceLocationInfo>(manager.GetLocation(cellInfo, false, cache).LocationInfo);

            manager.RemoveLocation(moved);
            Assert.False(manager.ContainsLocation(new[] { moved.LocationInfo }));
        }

        /// <summary>
        /// Copying a sheet's parts stores a reference for each at once and matches the new
        /// locations to the parts by their correlation ids; a sheet-level location is not stored.
        /// </summary>
        [Fact]
        public void CreateLocations_StoresEachCellReferenceAndKeepsItsCorrelationId()
        {
            // Three inputs: a whole row given as a cell reference, a sheet location and a plain
            // cell.
            var manager = new LocationManager(new InMemoryCellReferenceDataSource());
            var row = LocationHelper.GetLocationInfo("Book1", Sheet, new CellAddress(3, 0));
            var cell = new CellLocationInfo(new CellAddress(3, 4), Sheet, "Book1", LocationInfo.DefaultLocationCategory);
            var sheet = new SheetLocationInfo(Sheet, "Book1");
            var ids = new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };

            // Results are matched to inputs by correlation id, not by order; ToDictionary would
            // throw on a duplicate id.
            var results = manager.CreateLocations(new[] { new CreateLocationArguments(row, ids[0]), new CreateLocationArguments(sheet, ids[1]), new CreateLocationArguments(cell, ids[2]) })
                .ToDictionary(r => r.CorrelationId, r => r.Location);

            Assert.Equal(new CellAddress(3, 0), results[ids[0]].GetCellAddress());
            // The sheet location comes back with the same info instance and is not stored.
            Assert.Same(sheet, results[ids[1]].LocationInfo);
            Assert.Equal(new CellAddress(3, 4), results[ids[2]].GetCellAddress());
            // Only the row and the cell get stored references; this data source gives keys from 1
            // upwards.
            Assert.All(new[] { results[ids[0]], results[ids[2]] }, l => Assert.NotEqual(0, ((CellReferenceLocationInfo)l.LocationInfo).Key));
            Assert.True(manager.ContainsLocation(new[] { row, cell }));
        }
    }

    /// <summary>
    /// Keeps cell references in memory as a workbook keeps them in its names: each has a key, and
    /// inserting rows moves the cells below.
    /// </summary>
    internal sealed class InMemoryCellReferenceDataSource : ICellReferenceInfoDataSource
    {
        /// <summary>
        /// Stored references in the order they were added; InsertRows replaces entries in place.
        /// </summary>
        private readonly List<CellReferenceLocationInfo> references = new List<CellReferenceLocationInfo>();
        /// <summary>
        /// Last key given out; the pre-increment in AddLocationAsync makes the first key 1, and a
        /// deleted key is not given again.
        /// </summary>
        private int lastKey;

        public event EventHandler<CellReferencesChangedEventArgs> CellReferencesChanged;

        /// <summary>
        /// Every reference at or below beforeRow is replaced by one with the same key and a row
        /// moved down by count. Example: a cell at row 4 with InsertRows(2, 3) moves to row 7; one
        /// at row 1 stays. Offset throws ArgumentOutOfRangeException if the move leaves the sheet.
        /// </summary>
        public void InsertRows(int beforeRow, int count)
        {
            for (int i = 0; i < this.references.Count; i++)
            {
                var reference = this.references[i];
                var cell = reference.CellLocationInfo;
                if (cell.CellAddress.Row >= beforeRow)
                {
                    var moved = new CellLocationInfo(cell.CellAddress.Offset(count, 0), cell.SheetLocationInfo.SheetInfo, cell.BookLocationInfo.BookName, cell.Category);
                    this.references[i] = new CellReferenceLocationInfo(reference.Key, moved);
                }
            }

            // Raised on every call, even when nothing moved, and always names Book1.
            this.CellReferencesChanged?.Invoke(this, new CellReferencesChangedEventArgs("Book1"));
        }

        /// <summary>
        /// Passing a null category to Find takes references of any category.
        /// </summary>
        public Task<CellReferenceLocationInfoCollection> GetLocationInfoCollectionAsync(string bookName, SheetInfo sheetInfo)
        {
            return Task.FromResult(new CellReferenceLocationInfoCollection(this.Find(bookName, sheetInfo, null)));
        }

        public Task<CellReferenceLocationInfoCollection> GetLocationInfoCollectionAsync(string bookName, SheetInfo sheetInfo, LocationCategory cellCategory)
        {
            return Task.FromResult(new CellReferenceLocationInfoCollection(this.Find(bookName, sheetInfo, cellCategory)));
        }

        public Task<CellReferenceLocationInfo> AddLocationAsync(CellReferenceLocationInfo locationInfo)
        {
            // The incoming key is ignored; a new key is given and the stored copy returned.
            var stored = new CellReferenceLocationInfo(++this.lastKey, locationInfo.CellLocationInfo);
            this.references.Add(stored);
            return Task.FromResult(stored);
        }

        /// <summary>
        /// Adds one by one, so the returned infos follow the input order with rising keys.
        /// </summary>
        public async Task<IEnumerable<CellReferenceLocationInfo>> AddLocationsAsync(IEnumerable<CellReferenceLocationInfo> locationInfo)
        {
            var result = new List<CellReferenceLocationInfo>();
            foreach (var info in locationInfo)
            {
                result.Add(await this.AddLocationAsync(info));
            }

            return result;
        }

        /// <summary>
        /// Replaces each argument's LocationInfo with the stored copy, keeping its correlation
        /// data, and returns the same sequence.
        /// </summary>
        public async Task<IEnumerable<CreateCellReferenceArguments<T>>> AddLocationsAsync<T>(IEnumerable<CreateCellReferenceArguments<T>> locationInfo)
        {
            foreach (var arguments in locationInfo)
            {
                arguments.LocationInfo = await this.AddLocationAsync(arguments.LocationInfo);
            }

            return locationInfo;
        }

        public Task DeleteLocationAsync(CellReferenceLocationInfo locationInfo)
        {
            // Removes by key only; a key not stored is ignored.
            this.references.RemoveAll(r => r.Key == locationInfo.Key);
            return Task.CompletedTask;
        }

        public Task DeleteLocationsAsync(IEnumerable<CellReferenceLocationInfo> locationInfo)
        {
            foreach (var info in locationInfo)
            {
                this.references.RemoveAll(r => r.Key == info.Key);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Delegates with a null category, meaning any category.
        /// </summary>
        public Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, CellAddress cellAddress)
        {
            return this.GetLocationAsync(bookName, sheetInfo, cellAddress, null);
        }

        public Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, int key)
        {
            return this.GetLocationAsync(bookName, sheetInfo, key, null);
        }

        public Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationCategory cellCategory)
        {
            // First reference at the address within the book and sheet; null when none is there.
            return Task.FromResult(this.Find(bookName, sheetInfo, cellCategory).FirstOrDefault(r => r.CellLocationInfo.CellAddress == cellAddress));
        }

        public Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, int key, LocationCategory cellCategory)
        {
            // A key is found only within the given book and sheet.
            return Task.FromResult(this.Find(bookName, sheetInfo, cellCategory).FirstOrDefault(r => r.Key == key));
        }

        public Task<bool> ContainsLocationAsync(CellReferenceLocationInfo locationInfo)
        {
            // Checks the key alone, across all books and sheets.
            return Task.FromResult(this.references.Any(r => r.Key == locationInfo.Key));
        }

        /// <summary>
        /// Nothing to clean in memory.
        /// </summary>
        public Task CleanUpAsync(string bookName)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Matches the book by name and the sheet with SheetInfo equality; ToList takes a snapshot,
        /// so later changes to the list do not alter the result.
        /// </summary>
        private IEnumerable<CellReferenceLocationInfo> Find(string bookName, SheetInfo sheetInfo, LocationCategory category)
        {
            return this.references.Where(r => r.CellLocationInfo.BookLocationInfo.BookName == bookName
                && r.CellLocationInfo.SheetLocationInfo.SheetInfo == sheetInfo
                && (category == null || r.Category == category)).ToList();
        }
    }
}
