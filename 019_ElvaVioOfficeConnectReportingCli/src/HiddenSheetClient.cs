/*
 * Manages per-category hidden worksheets that store data blocks for other sheets, with each block
 * identified by a GUID key. GetHiddenSheet finds or creates the hidden sheet. GetRegionStartColumn
 * maps a key to the start of its six-column data block, registering the key when asked.
 * CleanUpSheetData drops the blocks of keys that are no longer kept. Rows 3 and 4 act as a map,
 * each column holding a key and its block's start column, while block data begins at row 5. Every
 * call rebuilds that map from the sheet through HiddenSheetInfo, so nothing is kept between calls.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using ElvaVio.OfficeConnect.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    internal class HiddenSheetClient : IHiddenSheetClient
    {
        #region const
        /// <summary>
        /// Excel's sheet name length limit; only the default name is checked against it.
        /// </summary>
        private const int MaxSheetNameLegnth = 31;
        /// <summary>
        /// Row 3 holds a sheet key in each map column, and row 4 holds the matching region start
        /// column.
        /// </summary>
        private const int SheetKeyRow = 3;
        private const int SheetRegionStartColumnRow = 4;

        /// <summary>
        /// Offsets inside a region for row, column and cell identity data. With a region starting
        /// at column 7, column data starts at column 9.
        /// </summary>
        private const int RowDataOffset = 0;
        private const int ColumnDataOffset = 2;
        private const int CellDataOffset = 4;

        /// <summary>
        /// Region data sits below the two map rows. Each region spans six columns, so regions added
        /// in turn to an empty sheet start at 1, 7, 13 and so on.
        /// </summary>
        private const int SheetDataStartRow = 5;
        private const int SheetDataColumnCount = 6;
        #endregion

        private readonly ISpreadsheetApplicationClient applicationClient;

        public string DefaultHiddenSheetName { get; }

        /// <summary>
        /// The name is validated before the client, so a bad name throws ArgumentException even
        /// when applicationClient is also null.
        /// </summary>
        public HiddenSheetClient(ISpreadsheetApplicationClient applicationClient, string defaultHiddenSheetName)
        {
            if (string.IsNullOrEmpty(defaultHiddenSheetName))
            {
                throw new ArgumentException("The default hidden sheet name cannot be null or empty.");
            }

            if (defaultHiddenSheetName.Length > MaxSheetNameLegnth)
            {
                throw new ArgumentException("The default sheet name cannot exceed the max sheet name allowed by Excel: " + MaxSheetNameLegnth.ToString(CultureInfo.InvariantCulture));
            }

            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));

            this.DefaultHiddenSheetName = defaultHiddenSheetName;
        }

        /// <summary>
        /// Get or create the hidden sheet for the given cell category.
        /// </summary>
        /// <param name="bookName">The name of book containing the hidden sheet</param>
        /// <param name="cellCategory"> The cell category for the sheet</param>
        public IWorksheetClient GetHiddenSheet(string bookName, LocationCategory cellCategory)
        {
            return GetHiddenSheet(bookName, cellCategory, true /*create*/);
        }

        /// <summary>
        /// Get or create the hidden sheet by name
        /// </summary>
        /// <param name="bookName">The name of book containing the hidden sheet</param>
        /// <param name="cellCategory"> The cell category for the sheet</param>
        /// <param name="create">Set to true if sheet should be created when there is no matching sheet name.</param>
        /// <returns></returns>
        public IWorksheetClient GetHiddenSheet(string bookName, LocationCategory cellCategory, bool create)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            string sheetName = GetHiddenSheetName(cellCategory);
            var workbook = this.applicationClient.GetContainerClient(bookName);

            if (workbook == null)
            {
                throw new InvalidOperationException("Workbook, " + bookName + " could not be found.");
            }

            // When the sheet is missing and create is false, null is returned.
            var hiddenSheet = workbook.GetWorksheetClient(sheetName);

            if (hiddenSheet == null && create)
            {
                // CreateSheet returns the new sheet's name. The sheet is then renamed to the
                // category's sheet name and hidden, all with screen updates suspended.
                applicationClient.ExecuteWithoutScreenUpdates(() =>
                {
                    var newName = workbook.CreateSheet();
                    hiddenSheet = workbook.GetWorksheetClient(newName);
                    hiddenSheet.SheetName = sheetName;
                    hiddenSheet.Visibility = SheetVisibility.Hidden;
                });
            }

            return hiddenSheet;
        }

        /// <summary>
        /// Deletes the hidden data sheet if it exists
        /// </summary>
        /// <param name="bookName"></param>
        /// <param name="cellCategory"></param>
        public void DeleteHiddenSheet(string bookName, LocationCategory cellCategory)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            // get default sheet name if LocationCategory is default
            string sheetName = GetHiddenSheetName(cellCategory);
            var workbook = this.applicationClient.GetContainerClient(bookName);
            // A missing workbook or sheet makes the call a no-op. As a result, the workbook is
            // known to be non-null in the finally block.
            var hiddenSheet = workbook?.GetWorksheetClient(sheetName);

            if (hiddenSheet == null)
            {
                return;
            }

            try
            {
                // In 2016 the hidden sheet has to be visible to delete it
                hiddenSheet.Visibility = SheetVisibility.Visible;
                hiddenSheet.DeleteSheet();
            }
            finally
            {
                // Looking the sheet up again shows whether the deletion took effect. If the sheet
                // still exists, whether or not DeleteSheet threw, it is hidden again and an error
                // is logged. Any exception still propagates after this block.
                hiddenSheet = workbook.GetWorksheetClient(sheetName);

                if (hiddenSheet != null)
                {
                    hiddenSheet.Visibility = SheetVisibility.Hidden;
                    Logger.WriteError("Error deleting hidden sheet");
                }
            }
        }

        /// <summary>
        /// Returns the hidden sheet name to use for the given category.
        /// </summary>
        public string GetHiddenSheetName(LocationCategory locationCategory)
        {
            // The default category maps to the configured name; any other category's Id is used
            // directly as the sheet name.
            if (locationCategory == LocationInfo.DefaultLocationCategory)
            {
                return this.DefaultHiddenSheetName;
            }
            else
            {
                return locationCategory.Id;
            }
        }

        /// <summary>
        /// Returns the column for the given sheet key. If the sheet key is not already in the map and create is set, we will generate a new one.
        /// </summary>
        /// <param name="sheetKey"></param>
        /// <param name="hiddenSheet"></param>
        /// <returns></returns>
        public int? GetRegionStartColumn(Guid sheetKey, IWorksheetClient hiddenSheet, LocationInfoIdentity identity, bool create)
        {
            // A missing key, sheet or identity gives null rather than an exception.
            if (sheetKey == Guid.Empty || hiddenSheet == null || identity == null)
            {
                return null;
            }

            var hiddenSheetInfo = HiddenSheetInfo.CreateHiddenSheetInfo(hiddenSheet);
            if (hiddenSheetInfo == null)
            {
                return null;
            }

            // Unknown keys yield 0 here. A start below the sheet's FirstColumn is treated as
            // absent.
            var regionStart = hiddenSheetInfo.GetSheetRegionStartColumn(sheetKey);

            if (regionStart < hiddenSheet.FirstColumn)
            {
                if (create)
                {
                    regionStart = AddSheet(hiddenSheetInfo, hiddenSheet, sheetKey);
                }
                else
                {
                    return null;
                }
            }

            int dataOffset;

            // Each case matches an Identity and compares it with one of the three known
            // identities. Any other identity returns null, even when a region was just added for
            // the key.
            switch (identity)
            {
                case Identity _ when identity == LocationInfo.RowLocationInfoIdentity:
                    dataOffset = RowDataOffset;
                    break;
                case Identity _ when identity == LocationInfo.ColumnLocationInfoIdentity:
                    dataOffset = ColumnDataOffset;
                    break;
                case Identity _ when identity == LocationInfo.CellLocationInfoIdentity:
                    dataOffset = CellDataOffset;
                    break;

                default:
                    return null;
            }

            // Example: a region starting at column 7 gives 7 for row data, 9 for column data and
            // 11 for cell data.
            return regionStart + dataOffset;
        }

        /// <summary>
        /// Writes the key into row 3 and the region start into row 4 of map column count + 1, then
        /// returns the region start. The map column is read before AddHiddenSheet because
        /// AddHiddenSheet grows the lookup, which would shift the column by one.
        /// </summary>
        private static int AddSheet(HiddenSheetInfo hiddenSheetInfo, IWorksheetClient hiddenSheet, Guid sheetKey)
        {
            var regionStartColumn = hiddenSheetInfo.NextAvailableSheetRegionStartColumn;
            var regionMapColumn = hiddenSheetInfo.AddHiddenSheet(sheetKey);

            var valueItems = new CellValueItemCollection(new RangeInfo(SheetKeyRow, regionStartColumn, SheetRegionStartColumnRow, regionStartColumn))
                            {
                                new CellValueItem(new ElvaVio.OfficeConnect.Common.CellAddress(SheetKeyRow, regionStartColumn), new CellValue<string>(sheetKey.ToString())),
                                new CellValueItem(new ElvaVio.OfficeConnect.Common.CellAddress(SheetRegionStartColumnRow, regionStartColumn), new CellValue<int>(regionMapColumn)),
                            };

            // Both map cells are written in a single Update call.
            hiddenSheet.GetExcelGridPresenter().Update(valueItems);

            return regionMapColumn;
        }

        public void CleanUpSheetData(IWorksheetClient hiddenSheet, IEnumerable<Guid> sheetToKeep)
        {
            if (hiddenSheet == null)
            {
                throw new ArgumentNullException(nameof(hiddenSheet));
            }

            // A null or empty keep list clears the whole sheet, map rows included.
            if (sheetToKeep.IsNullOrEmpty())
            {
                hiddenSheet.ClearAll();
                return;
            }

            var hiddenSheetInfo = HiddenSheetInfo.CreateHiddenSheetInfo(hiddenSheet);
            if (hiddenSheetInfo == null)
            {
                return;
            }

            var regionMapRangesToDelete = new List<RangeInfo>();
            var sheetRegionRangesToClear = new List<RangeInfo>();

            // Keys present in the map but not in sheetToKeep.
            var keysToBeRemoved = hiddenSheetInfo.SheetKeys.Except(sheetToKeep).ToArray();
            foreach (var sheetKey in keysToBeRemoved)
            {
                var regionMapColumn = hiddenSheetInfo.GetRegionMapColumn(sheetKey);
                // A zero column means the key was not found, so no range is added.
                if (regionMapColumn > 0)
                {
                    regionMapRangesToDelete.Add(new RangeInfo(SheetKeyRow, regionMapColumn, SheetRegionStartColumnRow, regionMapColumn));
                }

                var sheetRegionStart = hiddenSheetInfo.GetSheetRegionStartColumn(sheetKey);
                if (sheetRegionStart > 0)
                {
                    // Example: a region starting at column 7 clears columns 7 to 12, from row 5
                    // down to the sheet's last row.
                    sheetRegionRangesToClear.Add(new RangeInfo(SheetDataStartRow, sheetRegionStart, hiddenSheet.MaximumNumberOfRows, sheetRegionStart + SheetDataColumnCount - 1));
                }
            }

            // The map cells of dropped keys are deleted with DeleteDirection.Left, while their
            // data blocks are only cleared.
            hiddenSheet.Delete(DeleteDirection.Left, regionMapRangesToDelete.ToArray());
            hiddenSheet.Clear(sheetRegionRangesToClear.ToArray());
        }

        /// <summary>
        /// In-memory snapshot of the map rows. AddHiddenSheet changes only this snapshot; AddSheet
        /// writes the cells to the sheet.
        /// </summary>
        private class HiddenSheetInfo
        {
            /// <summary>
            /// Maps each sheet key to its region start column and its map column.
            /// </summary>
            private readonly IDictionary<Guid, (int regionStartColumn, int regionMapColumn)> sheetRegionLookup = new Dictionary<Guid, (int regionStartColumn, int regionMapColumn)>();

            #region internal property
            /// <summary>
            /// The next free region start. It is 1 for an empty map, or the largest loaded start +
            /// 6. Each AddHiddenSheet call advances it by 6.
            /// </summary>
            private int nextAvailableSheetRegionStartColumn = 1;
            public int NextAvailableSheetRegionStartColumn => this.sheetRegionLookup.Count + 1;

            public IEnumerable<Guid> SheetKeys => this.sheetRegionLookup.Keys;

            public int GetSheetRegionStartColumn(Guid sheetKey)
            {
                if (sheetRegionLookup.TryGetValue(sheetKey, out var item))
                {
                    return item.regionStartColumn;
                }

                return 0;
            }

            public int GetRegionMapColumn(Guid sheetKey)
            {
                if (sheetRegionLookup.TryGetValue(sheetKey, out var item))
                {
                    return item.regionMapColumn;
                }

                return 0;
            }

            /// <summary>
            /// The tuple is built before the insert, so the stored map column is the entry count
            /// before this key. Adding an existing key overwrites its entry.
            /// </summary>
            public int AddHiddenSheet(Guid sheetKey)
            {
                var sheetRegionStart = this.nextAvailableSheetRegionStartColumn;
                this.sheetRegionLookup[sheetKey] = (sheetRegionStart, this.sheetRegionLookup.Count);

                this.nextAvailableSheetRegionStartColumn += SheetDataColumnCount;
                return sheetRegionStart;
            }
            #endregion

            public static HiddenSheetInfo CreateHiddenSheetInfo(IWorksheetClient sheet)
            {
                // Reads rows 3 to 4 from the first column to the last used column of the sheet.
                IGridValueProvider gridDataValues = sheet.GetGridValueProvider(new RangeInfo(SheetKeyRow, sheet.FirstColumn, SheetRegionStartColumnRow, sheet.LastUsedColumn));

                object[,] dataValues = gridDataValues.GetValues();

                if (dataValues == null)
                {
                    return null;
                }

                var hiddenSheetInfo = new HiddenSheetInfo();

                int maximumSheetRegionStart = int.MinValue;

                // Value2 arrays are 1-based. Array row lowerBound is sheet row 3 (keys), and row
                // upperBound is sheet row 4 (region starts).
                int columnLowerBound = dataValues.GetLowerBound(1);
                int columnUpperBound = dataValues.GetUpperBound(1);
                int rowLowerBound = dataValues.GetLowerBound(0);
                int rowUpperBound = dataValues.GetUpperBound(0);

                for (int column = columnLowerBound; column <= columnUpperBound; column++)
                {
                    string key = dataValues[rowLowerBound, column]?.ToString();

                    if (!string.IsNullOrEmpty(key))
                    {
                        // Row 3 entries that are not GUIDs are skipped.
                        if (!Guid.TryParse(key, out Guid sheetIdentity))
                        {
                            continue;
                        }

                        string value = dataValues[rowUpperBound, column]?.ToString();
                        int sheetRegionStart = 0;
                        // A missing or non-numeric start is stored as 0 and does not affect the
                        // maximum.
                        if (!string.IsNullOrEmpty(value) && int.TryParse(dataValues[rowUpperBound, column].ToString(), out sheetRegionStart))
                        {
                            if (sheetRegionStart > maximumSheetRegionStart)
                            {
                                maximumSheetRegionStart = sheetRegionStart;
                            }
                        }

                        // column is the position within the read range, which matches the sheet
                        // column only when FirstColumn is 1. For duplicate keys, the later column
                        // wins.
                        hiddenSheetInfo.sheetRegionLookup[sheetIdentity] = (sheetRegionStart, column);
                    }
                }

                if (maximumSheetRegionStart != int.MinValue)
                {
                    // Example: loaded starts of 1 and 7 make the next start 13.
                    hiddenSheetInfo.nextAvailableSheetRegionStartColumn = maximumSheetRegionStart + SheetDataColumnCount;
                }

                return hiddenSheetInfo;
            }
        }
    }
}
