namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    /// <summary>
    /// Client for managing hidden worksheets to persist data inside the open book.
    /// </summary>
    public class HiddenSheetClient : IHiddenSheetClient
    {
        /// <summary>
        /// The max sheet name legnth
        /// </summary>
        private const int MaxSheetNameLegnth = 31;

        /// <summary>
        /// The sheet name tracker row
        /// </summary>
        private const int SheetNameTrackerRow = 2;

        /// <summary>
        /// The sheet key row
        /// </summary>
        private const int SheetKeyRow = 3;

        /// <summary>
        /// The sheet region start column row
        /// </summary>
        private const int SheetRegionStartColumnRow = 4;

        /// <summary>
        /// The row information offset
        /// </summary>
        private const int RowDataOffset = 0;

        /// <summary>
        /// The column information offset
        /// </summary>
        private const int ColumnDataOffset = 2;

        /// <summary>
        ///  The cell information offset
        /// </summary>
        private const int CellDataOffset = 4;

        /// <summary>
        /// The sheet data start row
        /// </summary>
        private const int SheetDataStartRow = 5;

        /// <summary>
        /// The sheet data column count
        /// </summary>
        private const int SheetDataColumnCount = 6;

        /// <summary>
        /// Application client
        /// </summary>
        private readonly ISpreadsheetApplicationClientAsync applicationClient;

        /// <summary>
        /// Gets the name of the default hidden sheet associated with this client.
        /// </summary>
        /// <value>The name of the default hidden sheet.</value>
        public string DefaultHiddenSheetName { get; }

        /// <summary>
        /// The helper to synchronize track locks
        /// </summary>
        private readonly AsyncLock asyncLock = new AsyncLock();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="HiddenSheetClient" /> class.
        /// </summary>
        /// <param name="applicationClient">Client used for interacting with Excel book.</param>
        /// <param name="defaultHiddenSheetName">Name of the default hidden sheet. All hidden sheets will be prefixed with this value as the first characters of their name.</param>
        /// <exception cref="System.ArgumentNullException">applicationClient</exception>
        /// <exception cref="System.ArgumentException">The default sheet name cannot exceed the max sheet name allowed by Excel:  + MaxSheetNameLegnth;defaultHiddenSheetName</exception>
        public HiddenSheetClient(ISpreadsheetApplicationClientAsync applicationClient, string defaultHiddenSheetName)
        {
            // The name is checked before the application client, so an empty name is reported
            // first even when the client is also null.
            if (string.IsNullOrEmpty(defaultHiddenSheetName))
            {
                throw new ArgumentException("The default hidden sheet name cannot be null or empty.");
            }

            // Sheet names are capped at 31 characters, and every hidden sheet name starts with
            // this value, so a longer prefix could never be applied.
            if (defaultHiddenSheetName.Length > MaxSheetNameLegnth)
            {
                throw new ArgumentException("The default sheet name cannot exceed the max sheet name allowed by Excel: " + MaxSheetNameLegnth.ToString(CultureInfo.InvariantCulture));
            }

            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.DefaultHiddenSheetName = defaultHiddenSheetName;
        }

        /// <summary>
        /// Gets the hidden sheet client async.
        /// </summary>
        /// <param name="bookName">Name of the book.</param>
        /// <param name="cellCategory">The cell category.</param>
        /// <returns>Task representing the initialization operation.</returns>
        public async Task<IWorksheetClientAsync> GetHiddenSheetAsync(string bookName, LocationCategory cellCategory)
        {
            return await this.GetHiddenSheetAsync(bookName, cellCategory, true).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the hidden sheet client async.
        /// </summary>
        /// <param name="bookName">Name of the book.</param>
        /// <param name="cellCategory">The cell category.</param>
        /// <param name="create">if set to <c>true</c> create sheet if it does not exist.</param>
        /// <returns>
        /// Task representing the initialization operation.
        /// </returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        public async Task<IWorksheetClientAsync> GetHiddenSheetAsync(string bookName, LocationCategory cellCategory, bool create)
        {
            Throw.IfNullOrEmpty(bookName, nameof(bookName));

            var workbook = await this.applicationClient.GetContainerClientAsync(bookName).ConfigureAwait(false);
            if (workbook == null)
            {
                throw new InvalidOperationException("Workbook, " + bookName + " could not be found.");
            }

            string hiddenSheetName = this.GetHiddenSheetName(cellCategory);
            var hiddenSheet = await workbook.GetWorksheetClientAsync(hiddenSheetName).ConfigureAwait(false);

            // The first lookup runs without the lock so the common case, an existing sheet or
            // create set to false, never waits. When create is false the result may be null.
            if (!create || hiddenSheet != null)
            {
                return hiddenSheet;
            }

            // The lock is taken only on the create path. The sheet is looked up a second time
            // inside it, so two callers racing past the first check do not both create a sheet.
            using (await this.asyncLock.LockAsync().ConfigureAwait(false))
            {
                var getSheetTask = workbook.GetWorksheetClientAsync(hiddenSheetName);
                // The returned task itself is checked for null before it is awaited.
                hiddenSheet = getSheetTask != null ? await getSheetTask.ConfigureAwait(false) : null;
                if (hiddenSheet != null)
                {
                    return hiddenSheet;
                }

                // The new sheet is created under a default name, then renamed, then made very
                // hidden. Doing this without screen updates keeps the visible intermediate sheet
                // from flashing.
                await this.applicationClient.ExecuteWithoutScreenUpdatesAsync(async () =>
                {
                    string newSheetName = await workbook.CreateSheetAsync().ConfigureAwait(false);

                    hiddenSheet = await workbook.GetWorksheetClientAsync(newSheetName).ConfigureAwait(false);
                    await hiddenSheet.SetSheetNameAsync(hiddenSheetName).ConfigureAwait(false);
                    await hiddenSheet.SetSheetVisibilityAsync(SheetVisibility.VeryHidden).ConfigureAwait(false);
                }).ConfigureAwait(false);
                
                // hiddenSheet was assigned inside the delegate. It is only set here if the
                // delegate completed before the execute call returned.
                return hiddenSheet;
            }
        }

        /// <summary>
        /// Deletes the hidden sheet client async.
        /// </summary>
        /// <param name="bookName">Name of the book.</param>
        /// <param name="cellCategory">The cell category.</param>
        /// <returns>Task representing the initialization operation.</returns>
        /// <exception cref="ArgumentException">
        /// Value can't be null or empty.
        /// </exception>
        public async Task DeleteHiddenSheetAsync(string bookName, LocationCategory cellCategory)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            string sheetName = this.GetHiddenSheetName(cellCategory);

            var workbook = await this.applicationClient.GetContainerClientAsync(bookName).ConfigureAwait(false);
            if (workbook == null)
            {
                return;
            }

            var hiddenSheet = await workbook.GetWorksheetClientAsync(sheetName).ConfigureAwait(false);
            if (hiddenSheet == null)
            {
                return;
            }

            try
            {
                // The sheet is made visible first, presumably because a very hidden sheet cannot
                // be deleted directly.
                await hiddenSheet.SetSheetVisibilityAsync(SheetVisibility.Visible).ConfigureAwait(false);
                await hiddenSheet.DeleteSheetAsync().ConfigureAwait(false);
            }
            finally
            {
                // The finally block runs after both success and failure. If the sheet still
                // exists, it is re-hidden so it does not stay visible, and the error is logged.
                // Any exception still propagates.
                hiddenSheet = await workbook.GetWorksheetClientAsync(sheetName).ConfigureAwait(false);
                if (hiddenSheet != null)
                {
                    await hiddenSheet.SetSheetVisibilityAsync(SheetVisibility.VeryHidden).ConfigureAwait(false);
                    Logger.WriteError("Error deleting hidden sheet");
                }
            }
        }

        /// <summary>
        /// Gets the name of the hidden sheet.
        /// </summary>
        /// <param name="locationCategory">The location category.</param>
        /// <returns>The hidden sheet name.</returns>
        public string GetHiddenSheetName(LocationCategory locationCategory)
        {
            // The default category maps to the configured prefix name. Any other category uses its
            // Id as the sheet name, without the prefix and without a length check.
            return locationCategory == LocationInfo.DefaultLocationCategory
                ? this.DefaultHiddenSheetName
                : locationCategory.Id;
        }

        /// <summary>
        /// Gets the locations to cell adddresses starting column async.
        /// </summary>
        /// <param name="sheetKey">The sheet key.</param>
        /// <param name="hiddenSheet">The hidden sheet.</param>
        /// <param name="identity">The mapper identity.</param>
        /// <param name="create">if set to <c>true</c> [create].</param>
        /// <returns>The start column or null.</returns>
        public async Task<int?> GetRegionStartColumnAsync(Guid sheetKey, IWorksheetClientAsync hiddenSheet, LocationInfoIdentity identity, bool create)
        {
            if (sheetKey == Guid.Empty || hiddenSheet == null || identity == null)
            {
                return null;
            }

            var hiddenSheetInfo = await HiddenSheetInfo.CreateHiddenSheetInfoAsync(hiddenSheet).ConfigureAwait(false);
            if (hiddenSheetInfo == null)
            {
                return null;
            }

            // A missing key yields 0, which is below FirstColumn when that is 1, so 0 means "not
            // registered".
            int startColumn = hiddenSheetInfo.GetSheetRegionStartColumn(sheetKey);

            // A key whose stored start column failed to parse is also stored as 0, so it takes
            // this branch too.
            if (startColumn < hiddenSheet.FirstColumn)
            {
                if (create)
                {
                    // AddSheetAsync returns the start of the new region, not the map column.
                    startColumn = await AddSheetAsync(hiddenSheetInfo, hiddenSheet, sheetKey).ConfigureAwait(false);
                }
                else
                {
                    return null;
                }
            }

            int offset;

            var locationInfoIdentity = identity;
            if (locationInfoIdentity == LocationInfo.RowLocationInfoIdentity)
            {
                offset = HiddenSheetClient.RowDataOffset;
            }
            else if (locationInfoIdentity == LocationInfo.ColumnLocationInfoIdentity)
            {
                offset = HiddenSheetClient.ColumnDataOffset;
            }
            else if (locationInfoIdentity == LocationInfo.CellLocationInfoIdentity)
            {
                offset = HiddenSheetClient.CellDataOffset;
            }
            else
            {
                return null;
            }

            // Each sheet region is 6 columns wide: rows at offset 0, columns at 2, cells at 4. For
            // example, a region starting at column 7 gives 7, 9 or 11.
            return startColumn + offset;
        }

        /// <summary>
        /// Cleans up sheet data async.
        /// </summary>
        /// <param name="hiddenSheet">The hidden sheet.</param>
        /// <param name="sheetToKeep">The sheet to keep.</param>
        /// <returns>Task representing the asynchronous operation.</returns>
        /// <exception cref="System.ArgumentNullException">hiddenSheet</exception>
        public async Task CleanUpSheetDataAsync(IWorksheetClientAsync hiddenSheet, IEnumerable<Guid> sheetToKeep)
        {
            if (hiddenSheet == null)
            {
                throw new ArgumentNullException(nameof(hiddenSheet));
            }

            // With nothing to keep, the whole hidden sheet is wiped, including the key and
            // start-column map in rows 3 and 4.
            if (sheetToKeep.IsNullOrEmpty())
            {
                await hiddenSheet.ClearAllAsync().ConfigureAwait(false);
                return;
            }

            var hiddenSheetInfo = await HiddenSheetClient.HiddenSheetInfo.CreateHiddenSheetInfoAsync(hiddenSheet).ConfigureAwait(false);
            if (hiddenSheetInfo == null)
            {
                return;
            }

            var deleteRanges = new List<RangeInfo>();
            var clearRanges = new List<RangeInfo>();

            // ToArray snapshots the keys to remove before any sheet changes are made.
            foreach (var sheetId in hiddenSheetInfo.SheetKeys.Except(sheetToKeep).ToArray())
            {
                int regionMapColumn = hiddenSheetInfo.GetRegionMapColumn(sheetId);
                if (regionMapColumn > 0)
                {
                    // The map cells in rows 3 and 4 are deleted with a left shift. Later map
                    // entries move left, so their stored map columns change on the sheet.
                    deleteRanges.Add(new RangeInfo(HiddenSheetClient.SheetKeyRow, regionMapColumn, HiddenSheetClient.SheetRegionStartColumnRow, regionMapColumn));
                }

                int sheetRegionStartColumn = hiddenSheetInfo.GetSheetRegionStartColumn(sheetId);
                if (sheetRegionStartColumn > 0)
                {
                    // The data block is cleared rather than deleted, from row 5 to the last row,
                    // across the region's 6 columns. Other regions keep their positions.
                    clearRanges.Add(new RangeInfo(HiddenSheetClient.SheetDataStartRow, sheetRegionStartColumn, await hiddenSheet.GetMaximumNumberOfRowsAsync().ConfigureAwait(false), sheetRegionStartColumn + HiddenSheetClient.SheetDataColumnCount - 1));
                }
            }

            // Row 2, the sheet name tracker, is always cleared in full, whichever sheets are kept.
            clearRanges.Add(new RangeInfo(HiddenSheetClient.SheetNameTrackerRow, hiddenSheet.FirstColumn, HiddenSheetClient.SheetNameTrackerRow, await hiddenSheet.GetMaximumNumberOfColumnsAsync().ConfigureAwait(false)));

            // Deletes run before clears. The clear ranges touch only row 2 and rows 5 and below,
            // which the left shift in rows 3 and 4 does not move.
            await hiddenSheet.DeleteAsync(DeleteDirection.Left, deleteRanges.ToArray()).ConfigureAwait(false);
            await hiddenSheet.ClearAsync(clearRanges.ToArray()).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds the sheet metadata to hidden sheet async.
        /// </summary>
        /// <param name="hiddenSheetInfo">The hidden sheet information.</param>
        /// <param name="hiddenSheet">The hidden sheet.</param>
        /// <param name="sheetKey">The sheet key.</param>
        /// <returns>
        /// The region start column.
        /// </returns>
        private static async Task<int> AddSheetAsync(HiddenSheetInfo hiddenSheetInfo, IWorksheetClientAsync hiddenSheet, Guid sheetKey)
        {
            // This is Count + 1, the next map column. It is not the region start, which
            // AddHiddenSheet returns.
            int newSheetStartColumn = hiddenSheetInfo.NextAvailableSheetRegionStartColumn;
            int newSheetRegionColumn = hiddenSheetInfo.AddHiddenSheet(sheetKey);

            // The map entry puts the key in row 3 and the region start in row 4 of one column. For
            // example, with two existing sheets it writes column 3, and the region start is taken
            // from the running counter.
            var cellValueItemCollection = new CellValueItemCollection(new RangeInfo(HiddenSheetClient.SheetKeyRow, newSheetStartColumn, HiddenSheetClient.SheetRegionStartColumnRow, newSheetStartColumn))
                                              {
                                                  new CellValueItem(new CellAddress(HiddenSheetClient.SheetKeyRow, newSheetStartColumn), new CellValue<string>(sheetKey.ToString())),
                                                  new CellValueItem(new CellAddress(HiddenSheetClient.SheetRegionStartColumnRow, newSheetStartColumn), new CellValue<int>(newSheetRegionColumn))
                                              };

            await hiddenSheet.GridPresenter.UpdateAsync(cellValueItemCollection).ConfigureAwait(false);

            return newSheetRegionColumn;
        }

        /// <summary>
        /// Wrapper for data on the hidden sheet.
        /// </summary>
        private sealed class HiddenSheetInfo
        {
            /// <summary>
            /// The sheet region lookup
            /// </summary>
            private readonly Dictionary<Guid, (int SheetRegionStartColumn, int RegionMapColumn)> sheetRegionLookup = new Dictionary<Guid, (int SheetRegionStartColumn, int RegionMapColumn)>();

            /// <summary>
            /// The next available sheet region start column
            /// </summary>
            private int nextAvailableSheetRegionStartColumn = 1;

            /// <summary>
            /// Gets the next available sheet region start column.
            /// </summary>
            public int NextAvailableSheetRegionStartColumn => this.sheetRegionLookup.Count + 1;

            /// <summary>
            /// Gets the sheet keys.
            /// </summary>
            public IEnumerable<Guid> SheetKeys => this.sheetRegionLookup.Keys;

            /// <summary>
            /// Gets the sheet region start column.
            /// </summary>
            /// <param name="sheetKey">The sheet key.</param>
            /// <returns>The region start column.</returns>
            public int GetSheetRegionStartColumn(Guid sheetKey)
            {
                if (this.sheetRegionLookup.TryGetValue(sheetKey, out var startColumnPair))
                {
                    return startColumnPair.SheetRegionStartColumn;
                }

                return 0;
            }

            /// <summary>
            /// Gets the region map column.
            /// </summary>
            /// <param name="sheetKey">The sheet key.</param>
            /// <returns>The region start column.</returns>
            public int GetRegionMapColumn(Guid sheetKey)
            {
                if (this.sheetRegionLookup.TryGetValue(sheetKey, out var startColumnPair))
                {
                    return startColumnPair.RegionMapColumn;
                }

                return 0;
            }

            /// <summary>
            /// Adds the hidden sheet.
            /// </summary>
            /// <param name="sheetKey">The sheet key.</param>
            /// <returns>The new sheet start column</returns>
            public int AddHiddenSheet(Guid sheetKey)
            {
                int sheetStartColumn = this.nextAvailableSheetRegionStartColumn;
                // The map column recorded here is Count before insertion, which differs from the
                // Count + 1 column AddSheetAsync writes. The value is only held in memory until
                // the sheet is re-read.
                this.sheetRegionLookup[sheetKey] = (sheetStartColumn, this.sheetRegionLookup.Count);
                // Regions are laid out 6 columns apart: 1, 7, 13 and so on. After a reload, the
                // next start is the largest stored start plus 6.
                this.nextAvailableSheetRegionStartColumn += HiddenSheetClient.SheetDataColumnCount;

                return sheetStartColumn;
            }

            /// <summary>
            /// Creates the hidden sheet information asynchronous.
            /// </summary>
            /// <param name="sheet">The hidden sheet.</param>
            /// <returns>Task representing the asynchronous operation.</returns>
            public static async Task<HiddenSheetInfo> CreateHiddenSheetInfoAsync(IWorksheetClientAsync sheet)
            {
                int lastColumn = await sheet.GetLastUsedColumnAsync().ConfigureAwait(false);
                // Only rows 3 and 4 are read, from the first column to the last used column.
                var range = new RangeInfo(SheetKeyRow, sheet.FirstColumn, SheetRegionStartColumnRow, lastColumn);
                var valuesArray = await sheet.GetGridValueProvider(range).GetValuesAsync().ConfigureAwait(false);
                if (valuesArray == null)
                {
                    return null;
                }

                var hiddenSheetInfo = new HiddenSheetInfo();
                var maxStartColumn = int.MinValue;

                int colLowerBound = valuesArray.Values.GetLowerBound(1);
                int colUpperBound = valuesArray.Values.GetUpperBound(1);
                int rowLowerBound = valuesArray.Values.GetLowerBound(0);
                int rowUpperBound = valuesArray.Values.GetUpperBound(0);

                for (int col = colLowerBound; col <= colUpperBound; col++)
                {
                    // The first row of the array holds keys. Cells that are not GUIDs are skipped.
                    string sheetKeyMaybeString = valuesArray[rowLowerBound, col]?.ToString();

                    if (!string.IsNullOrEmpty(sheetKeyMaybeString) && Guid.TryParse(sheetKeyMaybeString, out var sheetKey))
                    {
                        string maybeStartColumn = valuesArray[rowUpperBound, col]?.ToString();
                        int startColumn = 0;

                        // An unparsable start column leaves startColumn at 0, which later callers
                        // treat as "not registered".
                        if (!string.IsNullOrEmpty(maybeStartColumn) && int.TryParse(valuesArray[rowUpperBound, col].ToString(), out startColumn) && startColumn > maxStartColumn)
                        {
                            maxStartColumn = startColumn;
                        }

                        // A duplicate key in a later column overwrites the earlier entry.
                        hiddenSheetInfo.sheetRegionLookup[sheetKey] = (startColumn, col);
                    }
                }

                if (maxStartColumn != int.MinValue)
                {
                    // Only parsed starts count toward the maximum. With none, the next start stays
                    // at column 1.
                    hiddenSheetInfo.nextAvailableSheetRegionStartColumn = maxStartColumn + SheetDataColumnCount;
                }

                return hiddenSheetInfo;
            }
        }
    }
}
