using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// Keeps the cell references read for each book, sheet and category, so that a series of
    /// lookups reads each of them from the data source once.
    /// </summary>
    public class LocationCache : ILocationCache
    {
        private readonly Dictionary<Tuple<string, SheetInfo, LocationCategory>, CellReferenceLocationInfoCollection> collections
            = new Dictionary<Tuple<string, SheetInfo, LocationCategory>, CellReferenceLocationInfoCollection>();

        public void Clear()
        {
            this.collections.Clear();
        }

        /// <summary>
        /// Returns the cell references kept for the book, sheet and category, reading them first
        /// when none are kept.
        /// </summary>
        public async Task<CellReferenceLocationInfoCollection> GetCollectionAsync(
            string bookName,
            SheetInfo sheetInfo,
            LocationCategory category,
            Func<Task<CellReferenceLocationInfoCollection>> read)
        {
            var key = Tuple.Create(bookName, sheetInfo, category);
            if (!this.collections.TryGetValue(key, out var collection))
            {
                collection = await read().ConfigureAwait(false);
                this.collections[key] = collection;
            }

            return collection;
        }
    }
}
