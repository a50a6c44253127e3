/*
 * Keeps cell references in a list in memory and hands out their keys from a counter. Every add
 * ignores the key it is given: it wraps the CellLocationInfo in a new reference with the next key,
 * stores it, and raises CellReferencesChanged with that reference's book name. Queries filter on
 * book name and sheet through IsOnSheet, and some also filter on category, address or key. Deletes
 * match on key alone. CleanUpAsync drops a whole book without raising the event. Each method
 * finishes its work before returning an already-completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// The cell references of the designer in Word. A Word document has no sheet to keep them in,
    /// so they are kept in memory for the session, each with its own key.
    /// </summary>
    internal sealed class WordCellReferenceDataSource : ICellReferenceInfoDataSource
    {
        private readonly List<CellReferenceLocationInfo> cellReferences = new List<CellReferenceLocationInfo>();
        /// <summary>
        /// Keys start at 1 and only go up, so a deleted reference's key is never handed out again.
        /// </summary>
        private int nextKey = 1;

        /// <summary>
        /// Occurs when the references of a book change.
        /// </summary>
        public event EventHandler<CellReferencesChangedEventArgs> CellReferencesChanged;

        public Task<CellReferenceLocationInfoCollection> GetLocationInfoCollectionAsync(string bookName, SheetInfo sheetInfo)
        {
            return Task.FromResult(new CellReferenceLocationInfoCollection(this.cellReferences.Where(c => IsOnSheet(c, bookName, sheetInfo)).ToList()));
        }

        public Task<CellReferenceLocationInfoCollection> GetLocationInfoCollectionAsync(string bookName, SheetInfo sheetInfo, LocationCategory cellCategory)
        {
            return Task.FromResult(new CellReferenceLocationInfoCollection(this.cellReferences.Where(c => IsOnSheet(c, bookName, sheetInfo) && c.Category == cellCategory).ToList()));
        }

        public Task<CellReferenceLocationInfo> AddLocationAsync(CellReferenceLocationInfo locationInfo)
        {
            // The returned reference carries the new key, not the key of locationInfo, so callers
            // must keep the returned object.
            CellReferenceLocationInfo added = this.Add(locationInfo.CellLocationInfo);
            this.OnCellReferencesChanged(added);
            return Task.FromResult(added);
        }

        public Task<IEnumerable<CellReferenceLocationInfo>> AddLocationsAsync(IEnumerable<CellReferenceLocationInfo> locationInfo)
        {
            // ToList runs every Add before any event is raised, because Select alone would defer
            // the adds.
            List<CellReferenceLocationInfo> added = locationInfo.Select(l => this.Add(l.CellLocationInfo)).ToList();
            added.ForEach(this.OnCellReferencesChanged);
            return Task.FromResult<IEnumerable<CellReferenceLocationInfo>>(added);
        }

        public Task<IEnumerable<CreateCellReferenceArguments<T>>> AddLocationsAsync<T>(IEnumerable<CreateCellReferenceArguments<T>> locationInfo)
        {
            // Each CorrelationId is kept beside its new reference, so the caller can match each
            // result to the request it came from.
            List<CreateCellReferenceArguments<T>> added = locationInfo
                .Select(l => new CreateCellReferenceArguments<T>(l.CorrelationId, this.Add(l.LocationInfo.CellLocationInfo)))
                .ToList();
            added.ForEach(a => this.OnCellReferencesChanged(a.LocationInfo));
            return Task.FromResult<IEnumerable<CreateCellReferenceArguments<T>>>(added);
        }

        public Task DeleteLocationAsync(CellReferenceLocationInfo locationInfo)
        {
            return this.DeleteLocationsAsync(new[] { locationInfo });
        }

        public Task DeleteLocationsAsync(IEnumerable<CellReferenceLocationInfo> locationInfo)
        {
            foreach (CellReferenceLocationInfo location in locationInfo)
            {
                // Nothing is raised for a key that is not stored. If the same key appears twice in
                // the input, the second pass removes nothing and raises no second event.
                if (this.cellReferences.RemoveAll(c => c.Key == location.Key) > 0)
                {
                    this.OnCellReferencesChanged(location);
                }
            }

            return Task.CompletedTask;
        }

        public Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, CellAddress cellAddress)
        {
            // The result is null when no reference matches.
            return Task.FromResult(this.cellReferences.FirstOrDefault(c => IsOnSheet(c, bookName, sheetInfo) && c.CellLocationInfo.CellAddress == cellAddress));
        }

        public Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, int key)
        {
            return Task.FromResult(this.cellReferences.FirstOrDefault(c => IsOnSheet(c, bookName, sheetInfo) && c.Key == key));
        }

        public Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationCategory cellCategory)
        {
            return Task.FromResult(this.cellReferences.FirstOrDefault(c => IsOnSheet(c, bookName, sheetInfo) && c.Category == cellCategory && c.CellLocationInfo.CellAddress == cellAddress));
        }

        public Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, int key, LocationCategory cellCategory)
        {
            return Task.FromResult(this.cellReferences.FirstOrDefault(c => IsOnSheet(c, bookName, sheetInfo) && c.Category == cellCategory && c.Key == key));
        }

        public Task<bool> ContainsLocationAsync(CellReferenceLocationInfo locationInfo)
        {
            // Only the key is compared, so the book and sheet of locationInfo play no part.
            return Task.FromResult(this.cellReferences.Any(c => c.Key == locationInfo.Key));
        }

        public Task CleanUpAsync(string bookName)
        {
            // References without book information are removed only when bookName is null.
            this.cellReferences.RemoveAll(c => c.CellLocationInfo.BookLocationInfo?.BookName == bookName);
            return Task.CompletedTask;
        }

        private static bool IsOnSheet(CellReferenceLocationInfo cellReference, string bookName, SheetInfo sheetInfo)
        {
            // A reference without book information matches only a null bookName. The sheets are
            // compared with object.Equals, which also accepts nulls.
            return cellReference.CellLocationInfo.BookLocationInfo?.BookName == bookName
                && Equals(cellReference.CellLocationInfo.SheetLocationInfo.SheetInfo, sheetInfo);
        }

        private CellReferenceLocationInfo Add(CellLocationInfo cellLocationInfo)
        {
            // Post-increment: the first reference gets key 1, and the counter moves on to 2.
            var cellReference = new CellReferenceLocationInfo(this.nextKey++, cellLocationInfo);
            this.cellReferences.Add(cellReference);
            return cellReference;
        }

        private void OnCellReferencesChanged(CellReferenceLocationInfo cellReference)
        {
            // The book name in the event is null when the reference has no book information.
            this.CellReferencesChanged?.Invoke(this, new CellReferencesChangedEventArgs(cellReference.CellLocationInfo.BookLocationInfo?.BookName));
        }
    }
}
