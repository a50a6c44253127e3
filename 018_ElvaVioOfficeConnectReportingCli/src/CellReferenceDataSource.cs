using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Excel;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Excel implementation of a spreadsheet data source that stores cell reference locations in a hidden
    /// sheet and uses formulas to resolve the references to cell addresses.
    /// </summary>
    /// <remarks>
    /// See the base class for more details.
    /// </remarks>
    public class CellReferenceDataSource : ICellReferenceInfoDataSource
    {
        /// <summary>
        /// The hidden sheet row that binding data starts at.
        /// </summary>
        private const int BindingDataStartRow = 5;

        /// <summary>
        /// The list seperator.
        /// </summary>
        private readonly string listSeperator;

        /// <summary>
        /// The hidden sheet client instance.
        /// </summary>
        private readonly IHiddenSheetClient hiddenSheetClient;

        /// <summary>
        /// The application client instance.
        /// </summary>
        private readonly ISpreadsheetApplicationClientAsync applicationClient;

        /// <summary>
        /// The regex to match sheet name group.
        /// </summary>
        private const string SheetRegexGroup = "Sheet";

        /// <summary>
        /// The regex to match row group.
        /// </summary>
        private const string RowRegexGroup = "Row";

        /// <summary>
        /// The regex to match column group.
        /// </summary>
        private const string ColumnRegexGroup = "Column";

        /// <summary>
        /// The regex to match cell group.
        /// </summary>
        private const string CellRegexGroup = "Cell";

        /// <summary>
        /// The regex to match column group for a cell.
        /// </summary>
        private const string CellColumnRegexGroup = "C";

        /// <summary>
        /// The regex to match row group for a cell.
        /// </summary>
        private const string CellRowRegexGroup = "R";

        /// <summary>
        /// The name of the worksheet property that stores the ID of the latest added location.
        /// </summary>
        private const string CurrentIdPropertyName = "CurrentId";

        /// <summary>
        /// Regular expression to extract information from a fully qualified cell reference.
        /// </summary>
        private static readonly Regex cellReferenceRegex = new Regex(@"^=[@]?(?<Sheet>'?[^']+'?|[^!]+)!([$](?<Row>[\d]+):[$]([\d]+)|[$](?<Column>[A-Z]+):[$]([A-Z]+)|(?<Cell>[$](?<C>[A-Z]+)[$](?<R>[\d]+)))");

        /// <summary>
        /// String used for wild cards.
        /// </summary>
        private const string WildCard = "*";

        private const string SingleQuote = "'";

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public event EventHandler<CellReferencesChangedEventArgs> CellReferencesChanged;

        /// <summary>
        /// The calculate suppression.
        /// </summary>
        private readonly Suppression calculateSuppression = new Suppression();

        /// <summary>
        /// Gets a value indicating whether calculation events should be deferred until their next occurrence.
        /// </summary>
        protected virtual bool DeferCalculationHandlingUntilSubsequentCalculate => true;

        /// <summary>
        /// Initializes a new instance of the <see cref="CellReferenceDataSource"/> class.
        /// </summary>
        /// <param name="applicationClient">The Excel application instance.</param>
        public CellReferenceDataSource(ISpreadsheetApplicationClientAsync applicationClient)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.hiddenSheetClient = this.applicationClient.HiddenSheetClient;
            this.listSeperator = applicationClient.GetListSeparator();
            this.applicationClient.SheetCalculate += this.OnSheetCalculate;
        }

        /// <summary>
        /// Called when a sheet calculates.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnSheetCalculate(object sender, SheetEventArgs e)
        {
            // Calculations raised by this class's own hidden-sheet edits are ignored. When
            // handling is deferred, the first suppressed calculation also clears the suppression,
            // so the next calculation is reported again.
            if (this.calculateSuppression.IsSuppressed)
            {
                if (this.DeferCalculationHandlingUntilSubsequentCalculate)
                {
                    this.calculateSuppression.Resume();
                }

                return;
            }

            if (this.applicationClient.IsCalculationChanging)
            {
                return;
            }

            // Only a calculation of the hidden sheet means the stored references may have moved.
            // Calculations of other sheets are ignored. The sheet name is compared ordinally.
            if (e?.SheetIdentifier.Equals(this.hiddenSheetClient.DefaultHiddenSheetName, StringComparison.Ordinal) == true)
            {
                this.CellReferencesChanged?.Invoke(this, new CellReferencesChangedEventArgs(e.BookName));
            }
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<CellReferenceLocationInfoCollection> GetLocationInfoCollectionAsync(string bookName, SheetInfo sheetInfo)
        {
            return await this.GetLocationInfoCollectionAsync(bookName, sheetInfo, LocationInfo.DefaultLocationCategory).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<CellReferenceLocationInfoCollection> GetLocationInfoCollectionAsync(string bookName, SheetInfo sheetInfo, LocationCategory cellCategory)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            var cellReferenceLocationInfos = new CellReferenceLocationInfoCollection();
            var hiddenSheet = await this.hiddenSheetClient.GetHiddenSheetAsync(bookName, cellCategory).ConfigureAwait(false);
            var ranges = await this.GetLocationTypeRangeAsync(sheetInfo.SheetKey, hiddenSheet, false).ConfigureAwait(false);
            if (ranges == null)
            {
                return cellReferenceLocationInfos;
            }

            var sheet = await this.applicationClient.GetWorksheetClientAsync(bookName, sheetInfo.SheetKey).ConfigureAwait(false);
            if (sheet == null)
            {
                return cellReferenceLocationInfos;
            }

            string requestedSheetName = await sheet.GetSheetNameAsync().ConfigureAwait(false);
            foreach (LocationTypeRangeInfo rangeInfo in ranges)
            {
                var gridValueProvider = hiddenSheet.GetGridValueProvider(new RangeInfo(rangeInfo.StartRow, rangeInfo.FormulaColumn, rangeInfo.EndRow, rangeInfo.KeyColumn));
                var result = await this.GetFormulasAsync(gridValueProvider).ConfigureAwait(false);
                // A failed read ends the whole lookup and returns what was gathered so far,
                // without deleting anything.
                if (result?.IsSuccessful == false)
                {
                    return cellReferenceLocationInfos;
                }

                IValuesArray formulas = result?.Values;
                if (formulas != null)
                {
                    var rowIndicesToRemove = new List<int>();
                    int rowLowerBound = formulas.Values.GetLowerBound(0);
                    int rowUpperBound = formulas.Values.GetUpperBound(0);
                    int columnLowerBound = formulas.Values.GetLowerBound(1);
                    // The last column of the array is the key column and the first is the formula
                    // column. The name refers to the key column's bound.
                    int fomulaExists = formulas.Values.GetUpperBound(1);
                    for (int row = rowLowerBound; row <= rowUpperBound; row++)
                    {
                        string fomulaExist = formulas[row, fomulaExists]?.ToString();
                        // Only rows with an integer key are read. Blank or non-numeric key cells
                        // are skipped and are not deleted.
                        if (!string.IsNullOrEmpty(fomulaExist) && int.TryParse(fomulaExist, out int key))
                        {
                            string formula = formulas[row, columnLowerBound]?.ToString();
                            var cellAddress = CellAddress.Empty;
                            var sheetAddress = sheetInfo;
                            // Array rows are 1-based (Excel value arrays), so row 1 maps to
                            // rangeInfo.StartRow. Example: StartRow 5 and row 3 give sheet row 7.
                            int rowIndex = row + rangeInfo.StartRow - 1;
                            if (!string.IsNullOrEmpty(formula))
                            {
                                (cellAddress, var formulaSheetName) = GetLocationDetails(formula);
                                sheetAddress = new SheetInfo(sheetInfo.SheetKey, sheetInfo.SheetIndex, formulaSheetName);
                                // A formula that no longer parses, for example one whose target
                                // was deleted, is scheduled for removal.
                                if (cellAddress == CellAddress.Empty)
                                {
                                    rowIndicesToRemove.Add(rowIndex);
                                    continue;
                                }

                                // A formula pointing at a different sheet than the requested one
                                // is also removed. Such rows belong to the block of the requested
                                // sheet key but no longer resolve to it.
                                if (!requestedSheetName.Equals(formulaSheetName, StringComparison.Ordinal))
                                {
                                    rowIndicesToRemove.Add(rowIndex);
                                    continue;
                                }
                            }

                            if (cellAddress != CellAddress.Empty)
                            {
                                // A second occurrence of a key or an address is reported as a
                                // duplicate and its row is removed. The first occurrence is kept.
                                if (cellReferenceLocationInfos.Contains(key) || cellReferenceLocationInfos.Contains(cellAddress))
                                {
                                    rowIndicesToRemove.Add(rowIndex);
                                    cellReferenceLocationInfos.AddDuplicateLocation(new CellReferenceLocationInfo(key, CreateLocationInfo(bookName, sheetAddress, cellAddress, rangeInfo.LocationInfoIdentity, cellCategory)));
                                }
                                else
                                {
                                    cellReferenceLocationInfos.Add(new CellReferenceLocationInfo(key, CreateLocationInfo(bookName, sheetAddress, cellAddress, rangeInfo.LocationInfoIdentity, cellCategory)));
                                }
                            }
                        }
                    }

                    if (rowIndicesToRemove.Count > 0)
                    {
                        // Rows are deleted per type block, after reading. This keeps the row
                        // indices gathered during the loop valid.
                        await this.DeleteCellReferencesAsync(bookName, rangeInfo, cellCategory, rowIndicesToRemove).ConfigureAwait(false);
                    }
                }
            }

            return cellReferenceLocationInfos;
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<bool> ContainsLocationAsync(CellReferenceLocationInfo locationInfo)
        {
            if (locationInfo == null)
            {
                throw new ArgumentNullException(nameof(locationInfo));
            }

            string bookName = locationInfo.CellLocationInfo.BookLocationInfo?.BookName;
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't contain a null or empty book name.", nameof(locationInfo));
            }

            CellAddress cellAddress = locationInfo.CellLocationInfo.CellAddress;
            Guid sheetKey = locationInfo.CellLocationInfo.SheetLocationInfo.SheetInfo.SheetKey;
            LocationInfoIdentity locationIdentity = LocationInfo.CellLocationInfoIdentity;
            // A row index of 0 means a whole column, and a column index of 0 means a whole row.
            // The lookup is routed to the matching type block.
            if (cellAddress.Row == 0)
            {
                locationIdentity = LocationInfo.ColumnLocationInfoIdentity;
            }
            else if (cellAddress.Column == 0)
            {
                locationIdentity = LocationInfo.RowLocationInfoIdentity;
            }

            var hiddenSheet = await this.hiddenSheetClient.GetHiddenSheetAsync(bookName, locationInfo.Category).ConfigureAwait(false);
            LocationTypeRangeInfo rangeInfo = await this.GetLocationTypeRangeAsync(sheetKey, hiddenSheet, false, locationIdentity).ConfigureAwait(false);
            if (rangeInfo != null)
            {
                int? key = await this.GetKeyFromFormulaAsync(hiddenSheet, rangeInfo, GetFormulaLookupText(cellAddress)).ConfigureAwait(false);
                // A cell lookup, or any hit, settles the answer. A row or column that is not found
                // falls through, and the cell block is then searched with a wildcard address.
                if (locationIdentity == LocationInfo.CellLocationInfoIdentity || key.HasValue)
                {
                    return key.HasValue;
                }
            }

            rangeInfo = await this.GetLocationTypeRangeAsync(sheetKey, hiddenSheet, false, LocationInfo.CellLocationInfoIdentity).ConfigureAwait(false);
            if (rangeInfo != null)
            {
                int? key = await this.GetKeyFromFormulaAsync(hiddenSheet, rangeInfo, WildCard + ExcelAddressHelper.GetWildcardCellAddress(cellAddress)).ConfigureAwait(false);
                return key.HasValue;
            }

            return false;
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, CellAddress cellAddress)
        {
            return await this.GetLocationAsync(bookName, sheetInfo, cellAddress, LocationInfo.DefaultLocationCategory).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationCategory cellCategory)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            LocationInfoIdentity locationIdentity = LocationInfo.CellLocationInfoIdentity;
            if (cellAddress.Row == 0)
            {
                locationIdentity = LocationInfo.ColumnLocationInfoIdentity;
            }
            else if (cellAddress.Column == 0)
            {
                locationIdentity = LocationInfo.RowLocationInfoIdentity;
            }

            var hiddenSheet = await this.hiddenSheetClient.GetHiddenSheetAsync(bookName, cellCategory).ConfigureAwait(false);
            LocationTypeRangeInfo rangeInfo = await this.GetLocationTypeRangeAsync(sheetInfo.SheetKey, hiddenSheet, false, locationIdentity).ConfigureAwait(false);
            if (rangeInfo == null)
            {
                return null;
            }

            int? key = await this.GetKeyFromFormulaAsync(hiddenSheet, rangeInfo, GetFormulaLookupText(cellAddress)).ConfigureAwait(false);
            if (!key.HasValue)
            {
                return null;
            }

            return new CellReferenceLocationInfo(key.Value, CreateLocationInfo(bookName, sheetInfo, cellAddress, rangeInfo.LocationInfoIdentity, cellCategory));
        }

        /// <summary>
        /// Gets the text to look for when looking up a reference by cell location.
        /// </summary>
        /// <param name="cellAddress">The cell address to look up.</param>
        /// <returns>The lookup text.</returns>
        private static string GetFormulaLookupText(CellAddress cellAddress)
        {
            // The leading wildcard skips the quoted sheet prefix of the formula text. For a row or
            // column, a trailing wildcard is added so the address also matches the "$n:$n" form.
            string lookupText = WildCard + ExcelAddressHelper.GetAddress(cellAddress);
            if (cellAddress.Row == 0 || cellAddress.Column == 0)
            {
                lookupText += WildCard;
            }

            return lookupText;
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, int key)
        {
            return await this.GetLocationAsync(bookName, sheetInfo, key, LocationInfo.DefaultLocationCategory).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<CellReferenceLocationInfo> GetLocationAsync(string bookName, SheetInfo sheetInfo, int key, LocationCategory cellCategory)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            var hiddenSheet = await this.hiddenSheetClient.GetHiddenSheetAsync(bookName, cellCategory).ConfigureAwait(false);
            if (hiddenSheet == null)
            {
                return null;
            }

            IEnumerable<LocationTypeRangeInfo> ranges = await this.GetLocationTypeRangeAsync(sheetInfo.SheetKey, hiddenSheet, false).ConfigureAwait(false);
            // Blocks are searched in row, column, cell order, and the first block holding the key
            // wins.
            foreach (LocationTypeRangeInfo rangeInfo in ranges)
            {
                string formula = await this.GetFormulaFromKeyAsync(hiddenSheet, rangeInfo, key).ConfigureAwait(false);
                if (formula != null)
                {
                    (CellAddress cellAddress, string formulaSheetName) = GetLocationDetails(formula);
                    var newSheetInfo = new SheetInfo(sheetInfo.SheetKey, sheetInfo.SheetIndex, formulaSheetName);
                    return new CellReferenceLocationInfo(key, CreateLocationInfo(bookName, newSheetInfo, cellAddress, rangeInfo.LocationInfoIdentity, cellCategory));
                }
            }

            return null;
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<CellReferenceLocationInfo> AddLocationAsync(CellReferenceLocationInfo locationInfo)
        {
            IEnumerable<CellReferenceLocationInfo> createdLocations = await this.AddLocationsAsync(new[] { locationInfo }).ConfigureAwait(false);
            return createdLocations?.SingleOrDefault();
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task<IEnumerable<CellReferenceLocationInfo>> AddLocationsAsync(IEnumerable<CellReferenceLocationInfo> locationInfo)
        {
            IEnumerable<CreateCellReferenceArguments<int>> createdLocations = await this.AddLocationsAsync(locationInfo.Select(l => new CreateCellReferenceArguments<int>(l))).ConfigureAwait(false);
            return createdLocations.Select(l => l.LocationInfo);
        }

        /// <summary>
        /// Adds the given cell locations.
        /// </summary>
        /// <typeparam name="T">The type of argument to pass into the callback function.</typeparam>
        /// <param name="locationInfo">Collection of cell locations info to add.</param>
        /// <returns>Collection of the created locations.</returns>
        public async Task<IEnumerable<CreateCellReferenceArguments<T>>> AddLocationsAsync<T>(IEnumerable<CreateCellReferenceArguments<T>> locationInfo)
        {
            var createdLocations = new List<CreateCellReferenceArguments<T>>();

            foreach (var sheetGroup in locationInfo.GroupBy(s => s.LocationInfo.CellLocationInfo.SheetLocationInfo.SheetInfo))
            {
                var firstLocationInfo = sheetGroup.First();
                string bookName = firstLocationInfo.LocationInfo.CellLocationInfo.BookLocationInfo?.BookName;
                if (string.IsNullOrEmpty(bookName))
                {
                    throw new ArgumentException("Value can't contain a null or empty book name.", nameof(locationInfo));
                }

                // (re)establish the next unused unique ID for the locations that will be added
                var sheet = await this.applicationClient.GetWorksheetClientAsync(bookName, sheetGroup.Key.SheetKey).ConfigureAwait(false);
                if (sheet == null)
                {
                    Logger.WriteError("Failed to add location to the hidden sheet, because the sheet with the specified reporting sheet key was not found.");
                    return Enumerable.Empty<CreateCellReferenceArguments<T>>();
                }

                string idStr = await sheet.GetWorksheetPropertyAsync(CurrentIdPropertyName).ConfigureAwait(false);
                // A missing or unparsable CurrentId starts the count at 0.
                int id = int.TryParse(idStr, out int result) ? result : 0;
                bool locationsAddded = false;
                try
                {
                    IWorksheetClientAsync hiddenSheet = null;
                    await this.ExecuteNonCalculateActionAsync(async () =>
                        hiddenSheet = await this.hiddenSheetClient.GetHiddenSheetAsync(bookName, firstLocationInfo.LocationInfo.Category).ConfigureAwait(false)).ConfigureAwait(false);
                    int maxRow = 0;
                    if (hiddenSheet != null)
                    {
                        maxRow = await hiddenSheet.GetMaximumNumberOfRowsAsync().ConfigureAwait(false);
                    }

                    string formula = GetFormula(await sheet.GetSheetNameAsync().ConfigureAwait(false));

                    // create separate ranges for each row type- cell/row/column
                    foreach (var typeGroup in GroupLocationsByType(sheetGroup))
                    {
                        int? columnIndex = null;
                        await this.ExecuteNonCalculateActionAsync(async () =>
                            columnIndex = await this.hiddenSheetClient.GetRegionStartColumnAsync(sheetGroup.Key.SheetKey, hiddenSheet, typeGroup.Key, true).ConfigureAwait(false)).ConfigureAwait(false);
                        // If no region column is found for a type, the whole add stops and returns
                        // an empty result, even if earlier groups were already written.
                        if (!columnIndex.HasValue)
                        {
                            return Enumerable.Empty<CreateCellReferenceArguments<T>>();
                        }

                        // Column 0 holds the formula, which points at the referenced cell with an
                        // absolute address. Column 1 holds the numeric key. Keeping them side by
                        // side is what lets the key lookups use INDEX/MATCH.
                        int arraySize = typeGroup.Value.Count;
                        object[,] values = new object[arraySize, 2];
                        int valuesIndex = 0;
                        foreach (var arg in typeGroup.Value)
                        {
                            values[valuesIndex, 0] = formula + ExcelAddressHelper.GetAddress(arg.LocationInfo.CellLocationInfo.CellAddress);
                            // Keys are consecutive, starting after the stored CurrentId of the
                            // reporting sheet. A missing or unparsable property starts numbering
                            // at 1.
                            id++;
                            values[valuesIndex, 1] = id;
                            arg.LocationInfo = new CellReferenceLocationInfo(id, arg.LocationInfo.CellLocationInfo);
                            createdLocations.Add(arg);
                            valuesIndex++;
                        }

                        // create the range for the new locations
                        locationsAddded = await this.SetLocationRangeValueAsync(hiddenSheet, values, columnIndex.Value, arraySize, maxRow).ConfigureAwait(false);
                    }
                }
                finally
                {
                    // The new highest ID is written back only if a range write succeeded, so a
                    // failed group does not use up IDs. Note that an early return inside the try
                    // still passes through this block.
                    if (locationsAddded)
                    {
                        await sheet.SetWorksheetPropertyAsync(CurrentIdPropertyName, id.ToString(CultureInfo.InvariantCulture)).ConfigureAwait(false);
                    }
                }
            }

            return createdLocations;
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task DeleteLocationAsync(CellReferenceLocationInfo locationInfo)
        {
            await this.DeleteLocationsAsync(new[] { locationInfo }).ConfigureAwait(false);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task DeleteLocationsAsync(IEnumerable<CellReferenceLocationInfo> locationInfo)
        {
            if (locationInfo.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locationInfo));
            }

            var deleteAddressBuilder = new StringBuilder();
            CellReferenceLocationInfo firstNamedSheetLocation = locationInfo.FirstOrDefault(l =>
                !string.IsNullOrEmpty(l.CellLocationInfo.BookLocationInfo?.BookName));
            if (firstNamedSheetLocation == null)
            {
                Logger.WriteVerbose("Can't delete locations. At least one location needs to have a book name that is not null or empty.");
                return;
            }

            string bookName = firstNamedSheetLocation.CellLocationInfo.BookLocationInfo.BookName;
            // All deletions use the category of the first location and the book of the first
            // location that has a named book, even if other items differ.
            LocationCategory category = locationInfo.First().Category;
            var hiddenSheet = await this.hiddenSheetClient.GetHiddenSheetAsync(bookName, category).ConfigureAwait(false);

            // delete certain rows from the hidden sheet
            foreach (var sheetGroup in locationInfo.GroupBy(s => s.CellLocationInfo.SheetLocationInfo.SheetInfo))
            {
                foreach (var locationGroup in sheetGroup.GroupBy(l => l.CellLocationInfo.Identity))
                {
                    LocationTypeRangeInfo rangeInfo = await this.GetLocationTypeRangeAsync(sheetGroup.Key.SheetKey, hiddenSheet, false, locationGroup.Key).ConfigureAwait(false);
                    if (rangeInfo != null)
                    {
                        var range = new RangeInfo(rangeInfo.StartRow, rangeInfo.FormulaColumn, rangeInfo.EndRow, rangeInfo.KeyColumn);
                        var cellReferenceRowIndices = await GetCellReferenceRowIndicesAsync(locationGroup, hiddenSheet, range).ConfigureAwait(false);
                        if (cellReferenceRowIndices.Any())
                        {
                            await this.DeleteCellReferencesAsync(bookName, rangeInfo, category, cellReferenceRowIndices).ConfigureAwait(false);
                        }
                    }
                }
            }

            if (deleteAddressBuilder.Length > 0)
            {
                await this.DeleteFromHiddenSheetAsync(bookName, deleteAddressBuilder.ToString(), category).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public async Task CleanUpAsync(string bookName)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't contain a null or empty.", nameof(bookName));
            }

            var workbookClient = await this.applicationClient.GetContainerClientAsync(bookName).ConfigureAwait(false);
            if (workbookClient == null)
            {
                throw new ArgumentException("A workbook with the specified name doesn't exist.", nameof(bookName));
            }

            var sheetsToKeep = await workbookClient.GetSheetIdsAsync().ConfigureAwait(false);
            foreach (var locationCategory in workbookClient.LocationCategories)
            {
                var hiddenSheet = await this.hiddenSheetClient.GetHiddenSheetAsync(bookName, locationCategory, false).ConfigureAwait(false);
                if (hiddenSheet != null)
                {
                    // Clean up removes all data rows from the hidden sheet. We should suppress calculate events in order to not interfere with parallel worksheet calculations.
                    await this.ExecuteNonCalculateActionAsync(async () => await this.hiddenSheetClient.CleanUpSheetDataAsync(hiddenSheet, sheetsToKeep).ConfigureAwait(false)).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Gets formulas.
        /// </summary>
        /// <param name="valueProvider">The value provider.</param>
        /// <returns>The result object with the formulas.</returns>
        protected virtual async Task<GetFormulasResult> GetFormulasAsync(IGridValueProvider valueProvider)
        {
            IValuesArray values = null;
            if (valueProvider != null)
            {
                values = await valueProvider.GetFormulasAsync().ConfigureAwait(false);
            }

            return new GetFormulasResult(values, true);
        }

        /// <summary>
        /// Sets the given row of key-formula pairs.
        /// </summary>
        /// <param name="sheet">The worksheet.</param>
        /// <param name="value">Array containing keyFormula pairs to add.</param>
        /// <param name="columnIndex">The column index, where the location type belongs to.</param>
        /// <param name="rowsCount">The number of rows.</param>
        /// <param name="maxRow">The maximum row count.</param>
        /// <returns>A boolean indicating if the row was successfully set.</returns>
        private async Task<bool> SetLocationRangeValueAsync(IWorksheetClientAsync sheet, object[,] value, int columnIndex, int rowsCount, int maxRow)
        {
            int lastRow = await sheet.GetLastUsedRowForRangeAsync(new RangeInfo(BindingDataStartRow, columnIndex, maxRow, columnIndex)).ConfigureAwait(false);
            // Writes go to the row after the last used one in the formula column, but never above
            // BindingDataStartRow. If the column is used down to maxRow, 0 is passed and the write
            // starts at BindingDataStartRow.
            int firstFreeRow = Math.Max(BindingDataStartRow, lastRow < maxRow ? lastRow + 1 : 0);
            // The block is two columns wide, the formula column plus the key column to its right.
            // This matches the two-column values array.
            var range = new RangeInfo(firstFreeRow, columnIndex, firstFreeRow + rowsCount - 1, columnIndex + 1);
            await this.ExecuteNonCalculateActionAsync(async () => await sheet.GridPresenter.UpdateAsync(range, new ValuesArray(value)).ConfigureAwait(false)).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Groups cell locations by location info type.
        /// </summary>
        /// <typeparam name="T">The type of argument to pass into the add location function.</typeparam>
        /// <param name="locations">The locations to group.</param>
        /// <returns>Location args grouped by type.</returns>
        private static Dictionary<LocationInfoIdentity, List<CreateCellReferenceArguments<T>>> GroupLocationsByType<T>(IEnumerable<CreateCellReferenceArguments<T>> locations)
        {
            var locationsByType = new Dictionary<LocationInfoIdentity, List<CreateCellReferenceArguments<T>>>();
            foreach (var location in locations)
            {
                if (!locationsByType.TryGetValue(location.LocationInfo.CellLocationInfo.Identity, out List<CreateCellReferenceArguments<T>> addFormulaList))
                {
                    addFormulaList = new List<CreateCellReferenceArguments<T>>();
                    locationsByType.Add(location.LocationInfo.CellLocationInfo.Identity, addFormulaList);
                }

                addFormulaList.Add(location);
            }

            return locationsByType;
        }

        /// <summary>
        /// Deletes the specified cells.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="rangeInfo">The range of cells to delete from.</param>
        /// <param name="category">The category of the cells.</param>
        /// <param name="cellReferenceRowIndices">The cell references row indices to delete.</param>
        private async Task DeleteCellReferencesAsync(string bookName, LocationTypeRangeInfo rangeInfo, LocationCategory category, IEnumerable<int> cellReferenceRowIndices)
        {
            if (rangeInfo == null)
            {
                return;
            }

            var deleteAddressBuilder = new StringBuilder();
            await this.HandeCellReferenceDeleteAsync(bookName, rangeInfo, category, cellReferenceRowIndices, deleteAddressBuilder).ConfigureAwait(false);
            if (deleteAddressBuilder.Length > 0)
            {
                await this.DeleteFromHiddenSheetAsync(bookName, deleteAddressBuilder.ToString(), category).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Handles the deletion of the specified cells.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="rangeInfo">The range of cells to delete from.</param>
        /// <param name="category">The category of cells.</param>
        /// <param name="cellReferenceRowIndices">The cell reference row indices.</param>
        /// <param name="deleteAddressBuilder">The delete address builder.</param>
        private async Task HandeCellReferenceDeleteAsync(string bookName, LocationTypeRangeInfo rangeInfo, LocationCategory category, IEnumerable<int> cellReferenceRowIndices, StringBuilder deleteAddressBuilder)
        {
            // Rows are walked in the order given, and consecutive rows are merged into one range.
            // Indices are assumed ascending, because a gap is detected only as "current minus
            // previous is not 1". Unsorted input splits into single-row ranges with shifted
            // offsets.
            int groupDeleteCount = 0;
            int groupStartRow = 0;
            int groupEndRow = 0;
            int shiftUpAdjustment = 0;
            foreach (int cellReferenceRowIndex in cellReferenceRowIndices)
            {
                groupDeleteCount++;
                // Earlier ranges may already have been deleted with a shift up, so each original
                // index is moved up by the rows removed so far. Example: rows 7, 8 and 12, with 2
                // rows already deleted, gives 12 - 2 = 10.
                int currentRowIndex = cellReferenceRowIndex - shiftUpAdjustment;
                if (groupStartRow == 0)
                {
                    groupStartRow = currentRowIndex;
                }

                if (groupEndRow == 0)
                {
                    groupEndRow = currentRowIndex;
                }
                else
                {
                    // if there is a gap, delete the consecutive rows.
                    if (currentRowIndex - groupEndRow != 1)
                    {
                        // At a gap the finished group is handed on, counting only the rows before
                        // the current one (groupDeleteCount - 1). If that flushed the builder, the
                        // returned adjustment moves the current row and all later rows up.
                        int adjustment = await this.HandleRangeDeleteAsync(bookName, deleteAddressBuilder, groupStartRow, rangeInfo.FormulaColumn, groupEndRow, rangeInfo.KeyColumn, groupDeleteCount - 1, category).ConfigureAwait(false);
                        shiftUpAdjustment += adjustment;
                        currentRowIndex -= adjustment;
                        groupStartRow = currentRowIndex;
                    }

                    groupEndRow = currentRowIndex;
                }
            }

            // Zero is used as "no row yet". This holds because data rows start at
            // BindingDataStartRow, which is 5, so a real index is never 0.
            if (groupStartRow == 0)
            {
                // no rows to delete
                return;
            }

            // delete the last range
            await this.HandleRangeDeleteAsync(bookName, deleteAddressBuilder, groupStartRow, rangeInfo.FormulaColumn, groupEndRow, rangeInfo.KeyColumn, groupDeleteCount, category).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the specified range from the hidden sheet, if the specified delete address is too long to include the specified range address.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="deleteAddressBuilder">The delete address builder that holds the delete addresses so far.</param>
        /// <param name="startRow">The row index that the range starts at.</param>
        /// <param name="startColum">The column index that the range starts at.</param>
        /// <param name="endRow">The row index that the range ends at.</param>
        /// <param name="endColumn">The column index hat the range ends at.</param>
        /// <param name="deleteCount">The number of times delete has been applied to the specified location.</param>
        /// <param name="category">The category of the location.</param>
        /// <returns>The number of times the precedents fro the specified range have been deleted.</returns>
        private async Task<int> HandleRangeDeleteAsync(string bookName, StringBuilder deleteAddressBuilder, int startRow, int startColum, int endRow, int endColumn, int deleteCount, LocationCategory category)
        {
            int deleteAdjustment = 0;
            string rangeAddress = ExcelAddressHelper.GetAddress(new CellAddress(startRow, startColum), new CellAddress(endRow, endColumn));

            // There is a limit on the number of chars in a delete address. Due to this, we need to handle cases when the address is too long.
            if (deleteAddressBuilder.Length + rangeAddress.Length >= 255)
            {
                int adjustment = await this.DeleteFromHiddenSheetAsync(bookName, deleteAddressBuilder.ToString(), category).ConfigureAwait(false);
                // Up to deleteCount - 1 of the rows deleted by that flush can lie above the
                // pending range. The pending range is moved up by that amount. Example: 3 rows
                // before it were removed, so range 20:21 becomes 17:18.
                deleteAdjustment = Math.Min(adjustment, deleteCount - 1);
                deleteAddressBuilder.Clear();

                // When there is not enough chars left in the delete string to include the new address, we trigger the currently build delete addresses
                // and create a new range starting from the range where the formulas should be deleted. We need to offset the the new range by adjusting the amount of cell references that are guaranteed to be deleted.
                rangeAddress = ExcelAddressHelper.GetAddress(new CellAddress(startRow - deleteAdjustment, startColum), new CellAddress(endRow - deleteAdjustment, endColumn));
            }

            this.AppendRangeAddress(deleteAddressBuilder, rangeAddress);
            return deleteAdjustment;
        }

        /// <summary>
        /// Gets a list of the cell references row indices specified in the given range.
        /// </summary>
        /// <param name="locations">The locations.</param>
        /// <param name="sheet">The reporting hidden sheet.</param>
        /// <param name="range">The range in the reporting hidden sheet that the specified locations are in.</param>
        /// <returns>A list of the row indices in the range for the specified locations.</returns>
        private static async Task<List<int>> GetCellReferenceRowIndicesAsync(IEnumerable<CellReferenceLocationInfo> locations, IWorksheetClientAsync sheet, RangeInfo range)
        {
            var cellReferenceRowIndices = new List<int>();
            IGridValueProvider gridValueProvider = sheet.GetGridValueProvider(range);
            IValuesArray values = await gridValueProvider.GetValuesAsync().ConfigureAwait(false);
            if (values == null)
            {
                return cellReferenceRowIndices;
            }

            // Duplicate keys in the input throw from ToDictionary. The scan stops early once every
            // requested key has been found once.
            var keys = locations.ToDictionary(l => l.Key);
            int startRow = range.StartRow;
            int keyColumn = values.Values.GetUpperBound(1);
            for (int row = values.Values.GetLowerBound(0); row <= values.Values.GetUpperBound(0); row++)
            {
                if (cellReferenceRowIndices.Count == keys.Count)
                {
                    break;
                }

                string keyValue = values[row, keyColumn]?.ToString();
                if (!string.IsNullOrEmpty(keyValue) && int.TryParse(keyValue, out int key))
                {
                    if (keys.ContainsKey(key))
                    {
                        // The 1-based array row is converted to a hidden-sheet row. Indices are
                        // produced in ascending order, as the merge step in
                        // HandeCellReferenceDeleteAsync requires.
                        int rowNum = row + startRow - 1;
                        cellReferenceRowIndices.Add(rowNum);
                    }
                }
            }

            return cellReferenceRowIndices;
        }

        /// <summary>
        /// Appends a range address to the given string builder.
        /// </summary>
        /// <param name="deleteAddressBuilder">The string builder.</param>
        /// <param name="address">The range address to append.</param>
        private void AppendRangeAddress(StringBuilder deleteAddressBuilder, string address)
        {
            if (deleteAddressBuilder.Length > 0)
            {
                deleteAddressBuilder.Append(this.listSeperator);
            }

            deleteAddressBuilder.Append(address);
        }

        /// <summary>
        /// Deletes the precedents of the specified delete address.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="address">The delete address.</param>
        /// <param name="category">The location category.</param>
        /// <returns>The number of times that precedents from the specified address have been deleted.</returns>
        private async Task<int> DeleteFromHiddenSheetAsync(string bookName, string address, LocationCategory category)
        {
            var hiddenSheet = await this.hiddenSheetClient.GetHiddenSheetAsync(bookName, category).ConfigureAwait(false);
            bool rangeDeleted = false;
            await this.ExecuteNonCalculateActionAsync(async () => rangeDeleted = await hiddenSheet.DeleteAsync(DeleteDirection.Up, address).ConfigureAwait(false)).ConfigureAwait(false);
            if (!rangeDeleted)
            {
                Logger.WriteInformation($"The specified range couldn't be deleted: {address}");
                return 0;
            }

            int numberOfDeletedCells = await hiddenSheet.GetCellsCountAsync(address).ConfigureAwait(false);
            // Each row of a delete range spans two cells, the formula and the key column. Halving
            // the cell count gives the number of reference rows removed. Example: 6 cells means 3
            // rows. If the delete fails, 0 is returned, so callers do not shift.
            return numberOfDeletedCells / 2;
        }

        /// <summary>
        /// Extracts the cell address from the aggregation formula.
        /// </summary>
        /// <param name="formula">The formula containing the reference address.</param>
        /// <returns>The cell address and the sheet name.</returns>
        private static (CellAddress CellAddress, string SheetName) GetLocationDetails(string formula)
        {
            // Anything other than exactly one match counts as unparseable. The regex is anchored
            // at "=", so at most one match can occur.
            MatchCollection matches = cellReferenceRegex.Matches(formula);
            if (matches.Count != 1)
            {
                return (CellAddress.Empty, null);
            }

            Match match = matches[0];
            string sheetName = null;
            Group sheetNameGroup = match.Groups[SheetRegexGroup];
            if (sheetNameGroup.Success)
            {
                sheetName = sheetNameGroup.Value;
                if (sheetName.StartsWith(SingleQuote, StringComparison.Ordinal))
                {
                    // Remove the starting and trailing '
                    sheetName = sheetName.Substring(1, sheetName.Length - 2).Replace("''", "'", StringComparison.Ordinal);
                }
            }

            sheetNameGroup = match.Groups[RowRegexGroup];
            if (sheetNameGroup.Success)
            {
                bool couldParse = int.TryParse(sheetNameGroup.Value, out int rowOrColumnNumber);
                return (couldParse ? new CellAddress(rowOrColumnNumber, 0) : CellAddress.Empty, sheetName);
            }

            sheetNameGroup = match.Groups[ColumnRegexGroup];
            if (sheetNameGroup.Success)
            {
                int columnNumber = GetColumnNumber(sheetNameGroup.Value);
                return (new CellAddress(0, columnNumber), sheetName);
            }

            sheetNameGroup = match.Groups[CellRegexGroup];
            if (sheetNameGroup.Success)
            {
                int columnNumber = GetColumnNumber(match.Groups[CellColumnRegexGroup].Value);
                bool couldParse = int.TryParse(match.Groups[CellRowRegexGroup].Value, out int rowNumber);
                return (couldParse ? new CellAddress(rowNumber, columnNumber) : CellAddress.Empty, sheetName);
            }

            return (CellAddress.Empty, sheetName);
        }

        /// <summary>
        /// Calculates the column number for the given name (based on cell addressing in Excel).
        /// </summary>
        /// <param name="name">The name to convert.</param>
        /// <returns>Column number.</returns>
        private static int GetColumnNumber(string name)
        {
            // Bijective base 26: "A" is 1 and "AA" is 27, for example "AB" = 1*26 + 2 = 28. Only
            // uppercase A–Z is expected, as the regex guarantees.
            int columnNumber = 0;
            int multiplier = 1;
            for (int i = name.Length - 1; i >= 0; i--)
            {
                columnNumber += ((int)name[i] - 'A' + 1) * multiplier;
                multiplier *= 26;
            }

            return columnNumber;
        }

        /// <summary>
        /// Gets the address of the specified cell, in reference to its corresponding sheet.
        /// </summary>
        /// <param name="sheetName">The name of the sheet the cell in located on.</param>
        /// <returns>The address of the cell.</returns>
        private static string GetFormula(string sheetName)
        {
            var formulaBuilder = new StringBuilder();
            // The sheet name is always quoted and embedded quotes are doubled, so names with
            // spaces or quotes form a valid reference.
            formulaBuilder.Append('=').Append('\'');
            formulaBuilder.Append(sheetName.Replace("'", "''", StringComparison.Ordinal));
            formulaBuilder.Append('\'').Append('!');
            return formulaBuilder.ToString();
        }

        /// <summary>
        /// Creates a new cell location info from the given values.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="sheetInfo">The sheet info.</param>
        /// <param name="newCellAddress">The new cell address.</param>
        /// <param name="identity">The location identity.</param>
        /// <param name="locationCategory">The location category.</param>
        /// <returns>The new cell location info.</returns>
        private static CellLocationInfo CreateLocationInfo(string bookName, SheetInfo sheetInfo, CellAddress newCellAddress, LocationInfoIdentity identity, LocationCategory locationCategory)
        {
            if (identity == LocationInfo.RowLocationInfoIdentity)
            {
                return new RowLocationInfo(newCellAddress.Row, sheetInfo, bookName, locationCategory);
            }
            else if (identity == LocationInfo.ColumnLocationInfoIdentity)
            {
                return new ColumnLocationInfo(newCellAddress.Column, sheetInfo, bookName, locationCategory);
            }
            else if (identity == LocationInfo.CellLocationInfoIdentity)
            {
                return new CellLocationInfo(newCellAddress, sheetInfo, bookName, locationCategory);
            }
            else
            {
                return new CellLocationInfo(CellAddress.Empty, sheetInfo, bookName, locationCategory);
            }
        }

        /// <summary>
        /// Returns a list of location types for the specified sheet.
        /// </summary>
        /// <param name="sheetKey">The sheet key.</param>
        /// <param name="hiddenSheet">The hidden sheet.</param>
        /// <param name="create">Whether or not to create missing types.</param>
        /// <returns>A list of location types.</returns>
        private async Task<IEnumerable<LocationTypeRangeInfo>> GetLocationTypeRangeAsync(Guid sheetKey, IWorksheetClientAsync hiddenSheet, bool create)
        {
            var locationTypes = new LocationInfoIdentity[] { LocationInfo.RowLocationInfoIdentity, LocationInfo.ColumnLocationInfoIdentity, LocationInfo.CellLocationInfoIdentity };
            return await this.GetLocationTypeRangeAsync(sheetKey, hiddenSheet, create, locationTypes).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a location type for the specified sheet.
        /// </summary>
        /// <param name="sheetKey">The sheet key.</param>
        /// <param name="hiddenSheet">The hidden sheet.</param>
        /// <param name="create">Whether or not to create missing types.</param>
        /// <param name="locationIdentity">The location identity.</param>
        /// <returns>The location type.</returns>
        private async Task<LocationTypeRangeInfo> GetLocationTypeRangeAsync(Guid sheetKey, IWorksheetClientAsync hiddenSheet, bool create, LocationInfoIdentity locationIdentity)
        {
            var infos = await this.GetLocationTypeRangeAsync(sheetKey, hiddenSheet, create, new LocationInfoIdentity[] { locationIdentity }).ConfigureAwait(false);
            return infos?.FirstOrDefault();
        }

        /// <summary>
        /// Returns a list of location types for the specified sheet.
        /// </summary>
        /// <param name="sheetKey">The sheet key.</param>
        /// <param name="hiddenSheet">The hidden sheet.</param>
        /// <param name="create">Whether or not to create missing types.</param>
        /// <param name="identities">The location identities to get their location type ranges.</param>
        /// <returns>A list of location types.</returns>
        private async Task<IEnumerable<LocationTypeRangeInfo>> GetLocationTypeRangeAsync(Guid sheetKey, IWorksheetClientAsync hiddenSheet, bool create, params LocationInfoIdentity[] identities)
        {
            var locationTypeRangeInfos = new List<LocationTypeRangeInfo>();
            int maxRow = await hiddenSheet.GetMaximumNumberOfRowsAsync().ConfigureAwait(false);
            foreach (var locationType in identities)
            {
                int? columnIndex = await this.hiddenSheetClient.GetRegionStartColumnAsync(sheetKey, hiddenSheet, locationType, create).ConfigureAwait(false);
                if (columnIndex.HasValue)
                {
                    int lastRow = await hiddenSheet.GetLastUsedRowForRangeAsync(new RangeInfo(BindingDataStartRow, columnIndex.Value, maxRow, columnIndex.Value)).ConfigureAwait(false);
                    // A type gets a block only if its column holds data at or below
                    // BindingDataStartRow. Empty types are left out of the result.
                    if (lastRow >= BindingDataStartRow)
                    {
                        locationTypeRangeInfos.Add(new LocationTypeRangeInfo()
                        {
                            StartRow = BindingDataStartRow,
                            EndRow = lastRow,
                            FormulaColumn = columnIndex.Value,
                            KeyColumn = columnIndex.Value + 1,
                            LocationInfoIdentity = locationType
                        });
                    }
                }
            }

            return locationTypeRangeInfos;
        }

        /// <summary>
        /// Gets the formula at the given ID.
        /// </summary>
        /// <param name="hiddenSheet">The worksheet.</param>
        /// <param name="rangeInfo">The range containing the formulas and keys.</param>
        /// <param name="key">The key to search for.</param>
        /// <returns>The formula if it exists.</returns>
        private async Task<string> GetFormulaFromKeyAsync(IWorksheetClientAsync hiddenSheet, LocationTypeRangeInfo rangeInfo, int key)
        {
            string formulaValue = null;
            await this.ExecuteNonCalculateActionAsync(async () =>
            {
                // The key is matched exactly in the key column, and the formula text is read from
                // the same position in the formula column. No match gives an empty result, which
                // is mapped to null.
                string result = await hiddenSheet.EvaluateAsync(FormattableString.Invariant($"=FORMULATEXT(INDEX({rangeInfo.FormulaAddress},MATCH({key}, {rangeInfo.KeyAddress}, 0), 1))")).ConfigureAwait(false);
                formulaValue = result;
            }).ConfigureAwait(false);
            return string.IsNullOrEmpty(formulaValue) ? null : Convert.ToString(formulaValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the key at the given formula.
        /// </summary>
        /// <param name="hiddenSheet">The worksheet.</param>
        /// <param name="rangeInfo">The range info to get the key from.</param>
        /// <param name="formulaFindText">The formula text to look up.</param>
        /// <returns>The key value if it exists.</returns>
        private async Task<int?> GetKeyFromFormulaAsync(IWorksheetClientAsync hiddenSheet, LocationTypeRangeInfo rangeInfo, string formulaFindText)
        {
            // A block of a single row is widened by one row before FORMULATEXT is called on it.
            // This keeps the range passed to MATCH from being a single cell.
            int endRow = rangeInfo.StartRow == rangeInfo.EndRow ? rangeInfo.EndRow + 1 : rangeInfo.EndRow;
            string formulaRangeAddress = ExcelAddressHelper.GetAddress(new CellAddress(rangeInfo.StartRow, rangeInfo.FormulaColumn), new CellAddress(endRow, rangeInfo.FormulaColumn));
            string idValue = null;
            await this.ExecuteNonCalculateActionAsync(async () =>
            {
                string result = await hiddenSheet.EvaluateAsync(FormattableString.Invariant($"=INDEX({rangeInfo.KeyAddress},MATCH(\"{formulaFindText}\", FORMULATEXT({formulaRangeAddress}), 0), 1)")).ConfigureAwait(false);
                idValue = result;
            }).ConfigureAwait(false);
            int? id = null;
            // The result is a key only if it parses as an integer. Error values such as #N/A give
            // null.
            if (!string.IsNullOrEmpty(idValue) && int.TryParse(idValue, out int key))
            {
                id = key;
            }

            return id;
        }

        /// <summary>
        /// Executes the given action without firing calculate events.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        private async Task ExecuteNonCalculateActionAsync(Func<Task> action)
        {
            try
            {
                this.calculateSuppression.Suppress();
                await action().ConfigureAwait(false);
            }
            finally
            {
                // When handling is deferred, suppression is left on here. The next calculate event
                // is skipped and then resumes it, which absorbs the calculation caused by this
                // action.
                if (!this.DeferCalculationHandlingUntilSubsequentCalculate)
                {
                    this.calculateSuppression.Resume();
                }
            }
        }

        /// <summary>
        /// The result class of the GetFormulas function.
        /// </summary>
        protected class GetFormulasResult
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="GetFormulasResult"/> class.
            /// </summary>
            /// <param name="values">The value provider's values.</param>
            /// <param name="isSuccessful">The value indicating the success status of the operation.</param>
            public GetFormulasResult(IValuesArray values, bool isSuccessful)
            {
                this.Values = values;
                this.IsSuccessful = isSuccessful;
            }

            /// <summary>
            /// Gets the values.
            /// </summary>
            public IValuesArray Values { get; }

            /// <summary>
            /// Gets a value indicating whether the operation was successful.
            /// </summary>
            public bool IsSuccessful { get; }
        }

        /// <summary>
        /// Info class holding data for cell reference locations within a location type block.
        /// </summary>
        private class LocationTypeRangeInfo
        {
            /// <summary>
            /// Gets or sets the start row where the locations of this type start at.
            /// </summary>
            public int StartRow { get; set; }

            /// <summary>
            /// Gets or sets the end row of the locations.
            /// </summary>
            public int EndRow { get; set; }

            /// <summary>
            /// Gets or sets the formula column where fromulas to the locations are stored.
            /// </summary>
            public int FormulaColumn { get; set; }

            /// <summary>
            /// Gets or sets the key column where the keys for the locations are stored.
            /// </summary>
            public int KeyColumn { get; set; }

            /// <summary>
            /// Gets or sets the location info identity.
            /// </summary>
            public LocationInfoIdentity LocationInfoIdentity { get; set; }

            /// <summary>
            /// Gets the address of the range that contains all formulas for the locations of this type.
            /// </summary>
            public string FormulaAddress => ExcelAddressHelper.GetAddress(new CellAddress(this.StartRow, this.FormulaColumn), new CellAddress(this.EndRow, this.FormulaColumn));

            /// <summary>
            /// Gets the address of the range that contains all keys for the locations of this type.
            /// </summary>
            public string KeyAddress => ExcelAddressHelper.GetAddress(new CellAddress(this.StartRow, this.KeyColumn), new CellAddress(this.EndRow, this.KeyColumn));
        }
    }
}
