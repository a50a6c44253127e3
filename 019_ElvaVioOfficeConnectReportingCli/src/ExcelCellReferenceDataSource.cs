using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

using ElvaVio.Common;
using ElvaVio.Common.Office.Excel;
using ElvaVio.OfficeConnect.Clients.Excel;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

using Logger = ElvaVio.Common.Logger;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// Defines the two-way associations between report locations and cell addresses.
    /// </summary>
    public class ExcelCellReferenceDataSource : ICellReferenceInfoDataSource
    {
        #region Fields

        /// <summary>
        /// The row index where data begins to appear on the hidden sheet.
        /// </summary>
        private const int BindingDataStartRow = 5;

        /// <summary>
        /// The HRESULT returned when the formulas of a protected workbook can't be read.
        /// </summary>
        private const int ProtectedWorkbookHResult = -2146827284;

        /// <summary>
        /// The maximum length of a combined range address.
        /// </summary>
        private const int MaxAddressAllowed = 255;

        private readonly string listSeperator;

        /// <summary>
        /// Contains methods for interacting with the report locations hidden sheet.
        /// </summary>
        private readonly IHiddenSheetClient hiddenSheetClient;

        /// <summary>
        /// Represents a client to interact with realtime spreadsheet application.
        /// </summary>
        private readonly ISpreadsheetApplicationClient applicationClient;
        /// <summary>
        /// Matches the formula stored on the hidden sheet: an equals sign, a sheet name that may be
        /// quoted, then a whole-row reference ($5:$5), a whole-column reference ($B:$B) or an
        /// absolute cell ($B$5). Only the first row or column of a range is captured.
        /// </summary>
        private static readonly Regex cellReferenceRegex = new Regex(@"^=(?<Sheet>'?[^']+'?|[^!]+)!([$](?<Row>[\d]+):[$]([\d]+)|[$](?<Column>[A-Z]+):[$]([A-Z]+)|(?<Cell>[$](?<C>[A-Z]+)[$](?<R>[\d]+)))");

        private const string SheetRegexGroup = "Sheet";
        private const string RowRegexGroup = "Row";
        private const string ColumnRegexGroup = "Column";
        private const string CellRegexGroup = "Cell";
        private const string CellColumnRegexGroup = "C";
        private const string CellRowRegexGroup = "R";
        private const string CurrentIdPropertyName = "CurrentId";
        private const string WildCard = "*";
        private const string SingleQuote = "'";

        #endregion

        #region Constructor

        public ExcelCellReferenceDataSource(ISpreadsheetApplicationClient applicationClient)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));

            hiddenSheetClient = this.applicationClient.HiddenSheetClient;
            listSeperator = applicationClient.GetListSeparator();

            this.applicationClient.SheetCalculate += OnSheetCalculate;
        }

        #endregion

        #region Notifications

        private readonly Suppression calculateSuppression = new Suppression();

        /// <summary>
        /// Occurs when cell references need to be refreshed in reports.
        /// </summary>
        public event EventHandler<CellReferencesChangedEventArgs> CellReferencesChanged;

        void OnSheetCalculate(object sender, SheetCalculateEventArgs e)
        {
            // Changes this class makes to the hidden sheet run inside ExecuteNonCalculateAction.
            // They must not be reported as external reference changes, and neither may calculation
            // mode switches.
            if (calculateSuppression.IsSuppressed || ExcelCalculationUtility.IsCalculationChanging)
            {
                return;
            }

            // Only recalculation of the hidden sheet means the stored links may have moved, for
            // example after the user inserted rows on a reporting sheet.
            if (e.Sheet?.SheetName.Equals(hiddenSheetClient.DefaultHiddenSheetName, StringComparison.Ordinal) ?? false)
            {
                CellReferencesChanged?.Invoke(this, new CellReferencesChangedEventArgs(e.Sheet.BookName));
            }
        }

        #endregion

        #region Public Methods

        public CellReferenceLocationInfoCollection GetLocationInfoCollection(string bookName, SheetInfo sheetInfo)
        {
            return GetLocationInfoCollection(bookName, sheetInfo, LocationInfo.DefaultLocationCategory);
        }

        /// <summary>
        /// Gets all the the cell reference objects from the specified sheet.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="sheetInfo">Information about the sheet containing the cell references.</param>
        /// <param name="cellCategory">The category.</param>
        /// <returns>A collection containing cell reference objects.</returns>
        public CellReferenceLocationInfoCollection GetLocationInfoCollection(string bookName, SheetInfo sheetInfo, LocationCategory cellCategory)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            var collection = new CellReferenceLocationInfoCollection();

            // Read information about the location keys available on this sheet
            var hiddenSheet = hiddenSheetClient.GetHiddenSheet(bookName, cellCategory);

            // No hidden sheet means there are no locations available, return empty collection
            var rangeInfo = GetLocationTypeRange(sheetInfo.SheetKey, hiddenSheet, false);
            if (rangeInfo == null)
            {
                return collection;
            }

            var sheetClient = applicationClient.GetWorksheetClient(bookName, sheetInfo.SheetKey);

            // Sheet name may be null if the reporting sheet with the key provided is missing for some reason
            if (sheetClient == null)
            {
                return collection;
            }

            string sheetName = sheetClient.SheetName;

            foreach (var info in rangeInfo)
            {
                var gridValueProvider =
                    hiddenSheet.GetGridValueProvider(new RangeInfo(info.StartRow, info.FormulaColumn, info.EndRow, info.KeyColumn));

                object[,] values = null;
                try
                {
                    values = (object[,])gridValueProvider?.GetFormulas();
                }
                catch (COMException ex) when (ex.HResult.Equals(ProtectedWorkbookHResult))
                {
                    Logger.LogException(ex, "Unable to read formula values to get report locations. This workbook maybe be protected.");
                    return collection;
                }

                if (values == null)
                {
                    continue;
                }

                var offSheetIndices = new List<int>();

                // The bounds are read rather than assumed, so a range returned 1-based and one
                // returned 0-based are both walked correctly.
                int formulaRowStart = values.GetLowerBound(0);   // Add these values in case the range doesn't start at index 0
                int formulaRowEnd = values.GetUpperBound(0);

                int formulaColumn = values.GetLowerBound(1);
                int keyColumn = values.GetUpperBound(1);

                for (int r = formulaRowStart; r <= formulaRowEnd; r++)
                {
                    // Keys are read from the last column of the two-column block and formulas from
                    // the first.
                    string keyString = values[r, keyColumn]?.ToString();

                    if (string.IsNullOrEmpty(keyString) || !int.TryParse(keyString, out int key))
                    {
                        continue;
                    }

                    string formula = values[r, formulaColumn]?.ToString();

                    var hiddenSheetReferencingAddress = CellAddress.Empty;
                    var currentSheetInfo = sheetInfo;

                    // The values array is 1-based, so array row 1 maps to info.StartRow. With
                    // StartRow 5, array row 3 is sheet row 7.
                    int absoluteRow = r + info.StartRow - 1;

                    if (!string.IsNullOrEmpty(formula))
                    {
                        (hiddenSheetReferencingAddress, string referencedSheetName) = GetLocationDetails(formula);

                        currentSheetInfo = new SheetInfo(
                            sheetInfo.SheetKey,
                            sheetInfo.SheetIndex,
                            referencedSheetName);

                        // A formula the regex cannot parse, or one that points at another sheet,
                        // is treated as stale. Its row is queued for deletion rather than
                        // returned.
                        if (hiddenSheetReferencingAddress == CellAddress.Empty)
                        {
                            offSheetIndices.Add(absoluteRow);
                            continue;
                        }

                        if (!sheetName.Equals(referencedSheetName, StringComparison.Ordinal))
                        {
                            offSheetIndices.Add(absoluteRow);
                            continue;
                        }
                    }

                    // A row with a key but no formula is skipped and not deleted. Only rows whose
                    // formula was read are checked against the sheet.
                    if (hiddenSheetReferencingAddress == CellAddress.Empty)
                    {
                        // Only update off-sheet indices list when reading a cell reference, otherwise formula will be empty based on code points 1 and 2 below.
                        continue;
                    }

                    // Code point #1: Many KeyedCollection queries only check the key, some only the value.
                    // See CellReferenceLocationInfoCollection class for specifics.

                    var cellReferenceInfo = CreateLocationInfo(
                        bookName,
                        currentSheetInfo,
                        hiddenSheetReferencingAddress,
                        info.LocationInfoIdentity,
                        cellCategory);

                    // A key or address seen earlier makes this row a duplicate. The row is
                    // returned through AddDuplicateLocation and also queued for deletion, so only
                    // the first occurrence stays on the hidden sheet.
                    if (collection.Contains(key) || collection.Contains(hiddenSheetReferencingAddress))
                    {
                        offSheetIndices.Add(absoluteRow);
                        collection.AddDuplicateLocation(new CellReferenceLocationInfo(key, cellReferenceInfo));
                    }
                    else
                    {
                        // Code point #2: Even though the item might not get added, formula will get cleared
                        collection.Add(new CellReferenceLocationInfo(key, cellReferenceInfo));
                    }
                }

                // Rows are deleted only after the whole block is read, because deleting shifts the
                // rows still to be visited.
                if (offSheetIndices.Count > 0)
                {
                    // Code point #3: Formula should be cleared (see code point #1), which means this method will clean up the key too
                    DeleteCellReferences(bookName, info, cellCategory, offSheetIndices);
                }
            }

            return collection;
        }

        /// <summary>
        /// Determines whether the specified location info contains any matching items in the collection.
        /// </summary>
        public bool ContainsLocation(CellReferenceLocationInfo locationInfo)
        {
            if (locationInfo == null)
            {
                throw new ArgumentNullException(nameof(locationInfo));
            }

            // Read information about the location keys available on this sheet
            string bookName = locationInfo.CellLocationInfo.BookLocationInfo?.BookName;

            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't contain a null or empty book name.", nameof(locationInfo));
            }

            var newCellAddress = locationInfo.CellLocationInfo.CellAddress;
            var sheetKey = locationInfo.CellLocationInfo.SheetLocationInfo.SheetInfo.SheetKey;
            // Row 0 marks a whole-column location and column 0 a whole-row location. Anything else
            // is a single cell.
            var identity = newCellAddress.Row == 0 ? LocationInfo.ColumnLocationInfoIdentity
                : newCellAddress.Column == 0 ? LocationInfo.RowLocationInfoIdentity
                : LocationInfo.CellLocationInfoIdentity;

            var hiddenSheet = hiddenSheetClient.GetHiddenSheet(bookName, locationInfo.Category);

            var rangeInfo = GetLocationTypeRange(sheetKey, hiddenSheet, false, identity);

            if (rangeInfo != null)
            {
                // A null result means MATCH found no formula text ending in this address.
                object existingKey = GetKeyFromFormula(hiddenSheet, rangeInfo, GetFormulaLookupText(newCellAddress));
                bool found = existingKey != null;

                // A single cell that was not found directly can still lie inside a row or column
                // location. Those are looked up through the cell region using a wildcard pattern.
                if (identity == LocationInfo.CellLocationInfoIdentity || found)
                {
                    // No need to check on wildcards if this is a single cell, or a row/column is already found
                    return found;
                }
            }

            // Do wild card check
            rangeInfo = GetLocationTypeRange(sheetKey, hiddenSheet, false, LocationInfo.CellLocationInfoIdentity);

            if (rangeInfo != null)
            {
                object existingKey = GetKeyFromFormula(hiddenSheet, rangeInfo, WildCard + ExcelAddressHelper.GetWildcardCellAddress(newCellAddress));
                return existingKey != null;
            }

            return false;
        }

        /// <summary>
        /// Gets a CellReferenceInfo by its CellAddress for the sheet.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="sheetInfo">Information about the sheet containing the cell references.</param>
        /// <param name="cellAddress">The cell address.</param>
        /// <returns>CellReferenceLocationInfo or null.</returns>
        public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, CellAddress cellAddress)
        {
            return GetLocation(bookName, sheetInfo, cellAddress, LocationInfo.DefaultLocationCategory);
        }

        /// <summary>
        /// Gets a CellReferenceInfo by its CellAddress for the sheet.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="sheetInfo">Information about the sheet containing the cell references.</param>
        /// <param name="cellAddress">The cell address.</param>
        /// <param name="cellCategory">The category.</param>
        /// <returns>CellReferenceLocationInfo or null.</returns>
        public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationCategory cellCategory)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            var identity = cellAddress.Row == 0 ? LocationInfo.ColumnLocationInfoIdentity
                : cellAddress.Column == 0 ? LocationInfo.RowLocationInfoIdentity
                : LocationInfo.CellLocationInfoIdentity;

            // Read information about the location keys available on this sheet
            var hiddenSheet = hiddenSheetClient.GetHiddenSheet(bookName, cellCategory);
            var rangeInfo = GetLocationTypeRange(sheetInfo.SheetKey, hiddenSheet, false, identity);

            if (rangeInfo == null)
            {
                return null;
            }

            object key = GetKeyFromFormula(hiddenSheet, rangeInfo, GetFormulaLookupText(cellAddress));

            if (key == null)
            {
                return null;
            }

            int locationKey = Convert.ToInt32(key, CultureInfo.InvariantCulture);
            var cellReferenceInfo = CreateLocationInfo(
                bookName,
                sheetInfo,
                cellAddress,
                rangeInfo.LocationInfoIdentity,
                cellCategory);

            return new CellReferenceLocationInfo(locationKey, cellReferenceInfo);
        }

        private static string GetFormulaLookupText(CellAddress cellAddress)
        {
            // The leading wildcard skips the sheet-name prefix of the stored formula, so only the
            // address part has to match.
            string findText = WildCard + ExcelAddressHelper.GetAddress(cellAddress);

            // Whole rows and columns are stored as ranges such as $5:$5, so the text is wildcarded
            // on both sides and matches the stored form whatever its second half is.
            if (cellAddress.Row == 0 || cellAddress.Column == 0)
            {
                findText += WildCard;
            }

            return findText;
        }

        private static object GetFormulaFromKey(IWorksheetClient hiddenSheet, LocationTypeRangeInfo rangeInfo, int key)
        {
            if (hiddenSheet.CanEvaluate)
            {
                // Looks up the key in the key column and returns the text of the formula in the
                // same row. That text follows the referenced cell as it moves, which plain values
                // would not.
                return hiddenSheet.Evaluate(FormattableString.Invariant($"=FORMULATEXT(INDEX({rangeInfo.FormulaAddress},MATCH({key}, {rangeInfo.KeyAddress}, 0), 1))"));
            }

            throw new NotSupportedException();
        }

        private static object GetKeyFromFormula(IWorksheetClient hiddenSheet, LocationTypeRangeInfo rangeInfo, string formulaFindText)
        {
            if (hiddenSheet.CanEvaluate)
            {
                // FORMULATEXT over the whole formula column gives an array that MATCH searches
                // with wildcards. The key in the same row is returned, or an error value when
                // nothing matches.
                return hiddenSheet.Evaluate(FormattableString.Invariant($"=INDEX({rangeInfo.KeyAddress},MATCH(\"{formulaFindText}\", FORMULATEXT({rangeInfo.FormulaAddress}), 0), 1)"));
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets a CellReferenceInfo by its key for the sheet.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="sheetInfo">Information about the sheet containing the cell references.</param>
        /// <param name="key">The key.</param>
        /// <returns>CellReferenceLocationInfo or null.</returns>
        public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, int key)
        {
            return GetLocation(bookName, sheetInfo, key, LocationInfo.DefaultLocationCategory);
        }

        /// <summary>
        /// Gets a CellReferenceInfo by its key for the sheet.
        /// </summary>
        /// <param name="bookName">Gets the book name.</param>
        /// <param name="sheetInfo">Information about the sheet containing the cell references.</param>
        /// <param name="key">The key.</param>
        /// <param name="cellCategory">The category.</param>
        /// <returns>CellReferenceLocationInfo or null.</returns>
        public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, int key, LocationCategory cellCategory)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            // Read information about the location keys available on this sheet
            var hiddenSheet = hiddenSheetClient.GetHiddenSheet(bookName, cellCategory);

            if (hiddenSheet == null)
            {
                return null;
            }

            // Each region for this sheet, whether row, column or cell, is searched, and the first
            // one holding the key is returned.
            foreach (var rangeInfo in GetLocationTypeRange(sheetInfo.SheetKey, hiddenSheet, false))
            {
                object formulaValue = GetFormulaFromKey(hiddenSheet, rangeInfo, key);

                if (formulaValue == null)
                {
                    continue;
                }

                string formula = Convert.ToString(formulaValue, CultureInfo.InvariantCulture);

                (var cellAddress, string sheetName) = GetLocationDetails(formula);

                var cellReferenceSheetInfo = new SheetInfo(
                    sheetInfo.SheetKey,
                    sheetInfo.SheetIndex,
                    sheetName);

                var cellReferenceInfo = CreateLocationInfo(
                    bookName,
                    cellReferenceSheetInfo,
                    cellAddress,
                    rangeInfo.LocationInfoIdentity,
                    cellCategory);
                return new CellReferenceLocationInfo(key, cellReferenceInfo);
            }

            return null;
        }

        /// <summary>
        /// Adds a location.
        /// </summary>
        /// <param name="locationInfo">The location info.</param>
        /// <returns>CellReferenceLocationInfo.</returns>
        public CellReferenceLocationInfo AddLocation(CellReferenceLocationInfo locationInfo)
        {
            var locations = AddLocations(new[] { locationInfo });
            return locations?.SingleOrDefault();
        }

        /// <summary>
        /// Adds locations.
        /// </summary>
        /// <param name="locationInfo">The associated location info.</param>
        /// <returns>IEnumerable&lt;CellReferenceLocationInfo&gt;.</returns>
        public IEnumerable<CellReferenceLocationInfo> AddLocations(IEnumerable<CellReferenceLocationInfo> locationInfo)
        {
            return this.AddLocations(locationInfo.Select(l => new CreateCellReferenceArguments<int>(l))).Select(l => l.LocationInfo);
        }

        /// <summary>
        /// Adds locations.
        /// </summary>
        /// <param name="locationInfo">The associated location info.</param>
        /// <returns>IEnumerable&lt;CellReferenceLocationInfo&gt;.</returns>
        public IEnumerable<CreateCellReferenceArguments<T>> AddLocations<T>(IEnumerable<CreateCellReferenceArguments<T>> locationInfo)
        {
            var locations = new List<CreateCellReferenceArguments<T>>();

            // Locations are grouped per sheet because each reporting sheet keeps its own CurrentId
            // counter and hidden sheet region.
            foreach (var sheetGroup in locationInfo.GroupBy(s => s.LocationInfo.CellLocationInfo.SheetLocationInfo.SheetInfo))
            {
                string bookName = sheetGroup.First().LocationInfo.CellLocationInfo.BookLocationInfo?.BookName;

                if (string.IsNullOrEmpty(bookName))
                {
                    throw new ArgumentException("Value can't contain a null or empty book name.", nameof(locationInfo));
                }

                var sheetClient = applicationClient.GetWorksheetClient(bookName, sheetGroup.Key.SheetKey);

                // Sheet name may be null if the reporting sheet with the key provided is missing for some reason
                if (sheetClient == null)
                {
                    Logger.WriteError("Failed to add location to the hidden sheet, because the sheet with the specified reporting sheet key was not found.");
                    // Returning here drops the locations already added for earlier sheet groups
                    // from the result, although their rows stay written.
                    return Enumerable.Empty<CreateCellReferenceArguments<T>>();
                }

                // Each book will initializes the ID property
                string currentIdProperty = sheetClient.GetWorksheetProperty(CurrentIdPropertyName);
                // A missing or unreadable CurrentId starts numbering at 0, so the first key handed
                // out is 1. Keys are unique per sheet only.
                int id = int.TryParse(currentIdProperty, out int value) ? value : 0;
                // The counter is stored only after a write to the hidden sheet succeeded. A failed
                // write then hands out no keys that were never saved, and later adds reuse them.
                bool idSet = false;

                try
                {
                    IWorksheetClient hiddenSheet = null;
                    // Getting the hidden sheet may create it, which would otherwise raise a
                    // calculate event.
                    ExecuteNonCalculateAction(() => hiddenSheet = hiddenSheetClient.GetHiddenSheet(bookName, sheetGroup.First().LocationInfo.Category));

                    int hiddenSheetMaxRows = hiddenSheet?.MaximumNumberOfRows ?? 0;
                    string formula = GetFormula(sheetClient);

                    foreach (var typeGroup in GroupLocationsByType(sheetGroup))
                    {
                        int? columnIndex = null;
                        // Passing true creates the region for this sheet and type when it does not
                        // exist yet.
                        ExecuteNonCalculateAction(() => columnIndex = hiddenSheetClient.GetRegionStartColumn(sheetGroup.Key.SheetKey, hiddenSheet, typeGroup.Key, true));
                        if (!columnIndex.HasValue)
                        {
                            return Enumerable.Empty<CreateCellReferenceArguments<T>>(); // Shouldn't ever happen unless something unexpected is going on on the hidden sheet.
                        }

                        int locationCount = typeGroup.Value.Count;
                        object[,] valuesArray = new object[locationCount, 2];

                        int index = 0;
                        foreach (var location in typeGroup.Value)
                        {
                            // The formula is the quoted sheet prefix followed by the absolute
                            // address. Excel keeps this reference pointing at the same cell when
                            // rows or columns move.
                            valuesArray[index, 0] = formula + ExcelAddressHelper.GetAddress(location.LocationInfo.CellLocationInfo.CellAddress);
                            id++;

                            valuesArray[index, 1] = id;
                            // The caller's argument object is updated in place, so it carries the
                            // new key.
                            location.LocationInfo = new CellReferenceLocationInfo(id, location.LocationInfo.CellLocationInfo);
                            locations.Add(location);
                            ++index;
                        }

                        idSet = SetLocationRangeValue(hiddenSheet, valuesArray, columnIndex.Value, locationCount, hiddenSheetMaxRows);
                    }
                }
                finally
                {
                    if (idSet)
                    {
                        sheetClient.SetWorksheetProperty(CurrentIdPropertyName, id);
                    }
                }
            }

            return locations;
        }

        private bool SetLocationRangeValue(IWorksheetClient sheet, object[,] value, int columnIndex, int rowsCount, int maxRow)
        {
            int lastRow = sheet.GetLastUsedRowForRange(new RangeInfo(BindingDataStartRow, columnIndex, maxRow, columnIndex));
            // New rows go straight after the last used row of the formula column, and never above
            // BindingDataStartRow. When the column is filled up to maxRow, the start falls back to
            // row 5, and rows there are overwritten.
            int startRow = Math.Max(BindingDataStartRow, lastRow < maxRow ? lastRow + 1 : 0);

            // Set the cells in the hidden sheet associated with this report
            var range = new RangeInfo(startRow, columnIndex, startRow + rowsCount - 1, columnIndex + 1);

            ExecuteNonCalculateAction(() => sheet.GetExcelGridPresenter().Update(range, value));
            return true;
        }

        private static Dictionary<LocationInfoIdentity, List<CreateCellReferenceArguments<T>>> GroupLocationsByType<T>(
            IEnumerable<CreateCellReferenceArguments<T>> locations)
        {
            var result = new Dictionary<LocationInfoIdentity, List<CreateCellReferenceArguments<T>>>();

            foreach (var location in locations)
            {
                if (!result.TryGetValue(location.LocationInfo.CellLocationInfo.Identity, out List<CreateCellReferenceArguments<T>> items))
                {
                    items = new List<CreateCellReferenceArguments<T>>();
                    result.Add(location.LocationInfo.CellLocationInfo.Identity, items);
                }

                items.Add(location);
            }

            return result;
        }

        /// <summary>
        /// Deletes report cell_reference row in hidden sheet.
        /// </summary>
        /// <param name="locationInfo">The associated location info.</param>
        public void DeleteLocation(CellReferenceLocationInfo locationInfo)
        {
            DeleteLocations(new[] { locationInfo });
        }

        /// <summary>
        /// Deletes the report cell_reference rows in hidden sheet.
        /// </summary>
        /// <param name="locationInfo">The associated location info.</param>
        public void DeleteLocations(IEnumerable<CellReferenceLocationInfo> locationInfo)
        {
            // An empty input throws rather than returning. Callers must pass at least one
            // location.
            if (locationInfo.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locationInfo));
            }

            var deleteFromHiddenSheet = new StringBuilder();
            // Only one location needs a book name. Every location is treated as belonging to that
            // book and to the category of the first item.
            var sampleLocation = locationInfo.FirstOrDefault(l => !string.IsNullOrEmpty(l.CellLocationInfo.BookLocationInfo?.BookName));

            if (sampleLocation == null)
            {
                Logger.WriteVerbose("Can't delete locations. At least one location needs to have a book name that is not null or empty.");
                return;
            }

            string bookName = sampleLocation.CellLocationInfo.BookLocationInfo.BookName;
            var category = locationInfo.First().Category;
            var hiddenSheet = hiddenSheetClient.GetHiddenSheet(bookName, category);

            foreach (var sheetCollection in locationInfo.GroupBy(s => s.CellLocationInfo.SheetLocationInfo.SheetInfo))
            {
                foreach (var typeCollection in sheetCollection.GroupBy(l => l.CellLocationInfo.Identity))
                {
                    // Read information about the location keys available on this sheet
                    var rangeInfo = GetLocationTypeRange(sheetCollection.Key.SheetKey, hiddenSheet, false, typeCollection.Key);

                    if (rangeInfo == null)
                    {
                        // Range not found, it's not an issue if the items are already gone
                        continue;
                    }

                    var range = new RangeInfo(rangeInfo.StartRow, rangeInfo.FormulaColumn, rangeInfo.EndRow, rangeInfo.KeyColumn);
                    var cellReferences = GetCellReferenceRowIndices(typeCollection, hiddenSheet, range);

                    if (cellReferences.Any())
                    {
                        DeleteCellReferences(bookName, rangeInfo, category, cellReferences);
                    }
                }
            }

            // Ranges that were not flushed yet for this book are deleted in one call at the end.
            if (deleteFromHiddenSheet.Length > 0)
            {
                DeleteFromHiddenSheet(bookName, deleteFromHiddenSheet.ToString(), category);
            }
        }

        public void CleanUp(string bookName)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't contain a null or empty.", nameof(bookName));
            }

            var workbookClient = applicationClient.GetContainerClient(bookName);

            if (workbookClient == null)
            {
                throw new ArgumentException("A workbook with the specified name doesn't exist.", nameof(bookName));
            }

            // Create a list of visible sheets to keep in hidden sheet
            var sheetsToKeep = workbookClient.WorksheetClients.Where(c => c.IsReportingSheet).Select(c => c.GetSheetId());

            // Must loop through all location categories or deleted sheets will remain in the hidden sheets of unused categories.
            foreach (LocationCategory category in workbookClient.LocationCategories)
            {
                // The false argument keeps a missing hidden sheet from being created here.
                var hiddenSheet = hiddenSheetClient.GetHiddenSheet(bookName, category, false);
                if (hiddenSheet != null)
                {
                    // Clean up columns
                    ExecuteNonCalculateAction(() => hiddenSheetClient.CleanUpSheetData(hiddenSheet, sheetsToKeep));
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Deletes the cell references.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="rangeInfo">The range info.</param>
        /// <param name="category">The category.</param>
        /// <param name="cellReferenceRowIndices">The row indices to delete.</param>
        private void DeleteCellReferences(string bookName, LocationTypeRangeInfo rangeInfo, LocationCategory category, IEnumerable<int> cellReferenceRowIndices)
        {
            if (rangeInfo == null)
            {
                return;
            }

            var deleteFromHiddenSheet = new StringBuilder();
            HandeCellReferenceDelete(bookName, rangeInfo, category, cellReferenceRowIndices, deleteFromHiddenSheet);

            if (deleteFromHiddenSheet.Length > 0)
            {
                DeleteFromHiddenSheet(bookName, deleteFromHiddenSheet.ToString(), category);
            }
        }

        /// <summary>
        /// Handes the cell reference delete and calls out to delete.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="rangeInfo">The range info.</param>
        /// <param name="category">The category.</param>
        /// <param name="cellReferenceRowIndices">The cell reference row indices.</param>
        /// <param name="deleteAddressBuilder">The delete address builder.</param>
        private void HandeCellReferenceDelete(string bookName, LocationTypeRangeInfo rangeInfo, LocationCategory category, IEnumerable<int> cellReferenceRowIndices,
            StringBuilder deleteAddressBuilder)
        {
            // Deletes are made via specific ranges containing multiple rows (via Excel).  If we run into a max range limit, this part is complicated
            // as our deleteref range will shrink each time we call delete.  This means that we need to handle deleting rows at a time, adjust the next row index
            // then call delete at the next limit.  Once we are done, the ranges will be smaller than before.
            int count = 0;
            int startSectionRow = 0;
            int endSectionRow = 0;
            int overallDeletedRowCount = 0;

            foreach (int row in cellReferenceRowIndices)
            {
                count++;

                // Now take into account how many rows could have been deleted by previous operations
                int adjustedIndex = row - overallDeletedRowCount;

                // Zero marks "no section started", which works because hidden sheet rows begin at
                // BindingDataStartRow (5) and are never zero.
                if (startSectionRow == 0)
                {
                    startSectionRow = adjustedIndex;
                }

                if (endSectionRow == 0)
                {
                    endSectionRow = adjustedIndex;
                }
                else if (adjustedIndex - endSectionRow != 1)
                {
                    // non-adjacent cell ref so need to fire off delete
                    int deletedRowCount = HandleRangeDelete(
                            bookName,
                            deleteAddressBuilder,
                            startSectionRow,
                            rangeInfo.FormulaColumn,
                            endSectionRow,
                            rangeInfo.KeyColumn,
                            count - 1,
                            category);

                    overallDeletedRowCount += deletedRowCount;

                    // When a flush happened inside HandleRangeDelete, the rows above this one have
                    // already moved up by deletedRowCount, so the new section starts that many
                    // rows higher.
                    adjustedIndex -= deletedRowCount;
                    startSectionRow = adjustedIndex;
                }

                endSectionRow = adjustedIndex;
            }

            // Nothing to delete
            if (startSectionRow == 0)
            {
                return;
            }

            // Handle remaining rows all in one go.
            HandleRangeDelete(
                bookName,
                deleteAddressBuilder,
                startSectionRow,
                rangeInfo.FormulaColumn,
                endSectionRow,
                rangeInfo.KeyColumn,
                count,
                category);
        }

        private int HandleRangeDelete(string bookName, StringBuilder deleteAddressBuilder, int startRow,
            int startColum, int endRow, int endColumn, int deleteCount, LocationCategory category)
        {
            int deletedRowsCount = 0;

            string deleteRange = ExcelAddressHelper.GetAddress(new CellAddress(startRow, startColum), new CellAddress(endRow, endColumn));

            // The combined address is kept under 255 characters, the limit for a range address. A
            // single address may push the builder past it, and the builder is then flushed before
            // the append.
            if (deleteAddressBuilder.Length + deleteRange.Length >= MaxAddressAllowed)
            {
                deletedRowsCount = Math.Min(DeleteFromHiddenSheet(bookName, deleteAddressBuilder.ToString(), category), deleteCount - 1);
                deleteAddressBuilder.Clear();
                deleteRange = ExcelAddressHelper.GetAddress(new CellAddress(startRow - deletedRowsCount, startColum), new CellAddress(endRow - deletedRowsCount, endColumn));
            }

            AppendRangeAddress(deleteAddressBuilder, deleteRange);

            return deletedRowsCount;
        }

        /// <summary>
        /// Gets the cell reference row indices.
        /// </summary>
        /// <param name="locations">The locations to look up.</param>
        /// <param name="sheet">The hidden sheet.</param>
        /// <param name="range">The range containing formulas and keys.</param>
        /// <returns>A row indices collection.</returns>
        private static List<int> GetCellReferenceRowIndices(IEnumerable<CellReferenceLocationInfo> locations, IWorksheetClient sheet, RangeInfo range)
        {
            var rowIndices = new List<int>();
            var gridValueProvider = sheet.GetGridValueProvider(range);
            object[,] values = (object[,])gridValueProvider.GetValues();

            if (values == null)
            {
                return rowIndices;
            }

            // ToDictionary throws on duplicate keys, so the locations passed in must have distinct
            // keys.
            var referenceKeyLookup = locations.ToDictionary(l => l.Key);
            int startAddress = range.StartRow;
            int keyColumn = values.GetUpperBound(1);

            // Keys are matched against the last column of the values, and the loop stops early
            // once every requested key has a row.
            for (int indexRow = values.GetLowerBound(0); indexRow <= values.GetUpperBound(0); indexRow++)
            {
                if (rowIndices.Count == referenceKeyLookup.Count)
                {
                    break;
                }

                string keyString = values[indexRow, keyColumn]?.ToString();

                if (string.IsNullOrEmpty(keyString) || !int.TryParse(keyString, out int key))
                {
                    continue;
                }

                if (referenceKeyLookup.ContainsKey(key))
                {
                    int absoluteRow = indexRow + startAddress - 1;
                    rowIndices.Add(absoluteRow);
                }
            }

            return rowIndices;
        }

        /// <summary>
        /// Appends the range address.
        /// </summary>
        /// <param name="deleteAddressBuilder">The delete address builder.</param>
        /// <param name="address">The address.</param>
        private void AppendRangeAddress(StringBuilder deleteAddressBuilder, string address)
        {
            if (deleteAddressBuilder.Length > 0)
            {
                deleteAddressBuilder.Append(listSeperator);
            }

            deleteAddressBuilder.Append(address);
        }

        /// <summary>
        /// Deletes from hidden sheet.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="address">The address.</param>
        /// <param name="category">The category.</param>
        /// <returns>The number of rows deleted.</returns>
        private int DeleteFromHiddenSheet(string bookName, string address, LocationCategory category)
        {
            int rows = 0;
            var hiddenSheet = hiddenSheetClient.GetHiddenSheet(bookName, category);
            bool rangeDeleted = false;

            // The delete runs with calculation events suppressed, so the hidden sheet's own
            // recalculation does not raise CellReferencesChanged while it changes.
            ExecuteNonCalculateAction(() => rangeDeleted = hiddenSheet.Delete(DeleteDirection.Up, address));

            if (!rangeDeleted)
            {
                Logger.WriteInformation("The specified range couldn't be deleted: " + address);
            }
            else
            {
                int cellsCount = hiddenSheet.GetCellsCount(address);

                // Each of the cells contain key and type, get the number of rows with values deleted.
                rows = cellsCount / 2;
            }

            return rows;
        }

        /// <summary>
        /// Gets the location details.
        /// </summary>
        /// <param name="formula">The formula.</param>
        /// <returns>A <see cref="CellAddress"/> if it can be determined, <see cref="CellAddress.Empty"/> otherwise.</returns>
        private static (CellAddress cellAddress, string sheetName) GetLocationDetails(string formula)
        {
            var cellLocations = cellReferenceRegex.Matches(formula);

            // Anything other than exactly one match, including none, counts as unparseable and
            // yields CellAddress.Empty.
            if (cellLocations.Count != 1)
            {
                return (CellAddress.Empty, null);
            }

            var cellLocation = cellLocations[0];
            string sheetName = null;

            var regexGroup = cellLocation.Groups[SheetRegexGroup];
            if (regexGroup.Success)
            {
                sheetName = regexGroup.Value;

                if (sheetName.StartsWith(SingleQuote, StringComparison.Ordinal))
                {
                    // The surrounding quotes are removed and doubled quotes are unescaped. For
                    // example, 'Bob''s' becomes Bob's, the reverse of GetFormula.
                    sheetName = sheetName.Substring(1, sheetName.Length - 2).Replace("''", SingleQuote);
                }
            }

            regexGroup = cellLocation.Groups[RowRegexGroup];

            if (regexGroup.Success)
            {
                // Check if row is valid
                return (
                    int.TryParse(regexGroup.Value, out int row) ? new CellAddress(row: row, column: 0) : CellAddress.Empty,
                    sheetName);
            }

            regexGroup = cellLocation.Groups[ColumnRegexGroup];

            if (regexGroup.Success)
            {
                return (new CellAddress(row: 0, column: GetColumnNumber(regexGroup.Value)), sheetName);
            }

            regexGroup = cellLocation.Groups[CellRegexGroup];

            if (!regexGroup.Success)
            {
                return (CellAddress.Empty, sheetName);
            }

            // Make this a CellAddress
            int column = GetColumnNumber(cellLocation.Groups[CellColumnRegexGroup].Value);

            // Check if row is valid
            return (
                int.TryParse(cellLocation.Groups[CellRowRegexGroup].Value, out int rowValue) ? new CellAddress(row: rowValue, column) : CellAddress.Empty,
                sheetName);
        }

        /// <summary>
        /// Gets column number, 1 based
        /// </summary>
        private static int GetColumnNumber(string name)
        {
            int retVal = 0;
            int sigVal = 1;
            // Letters form a base-26 number with no zero digit, where A is 1 and Z is 26. For
            // example, AB gives 1*26 + 2 = 28.
            for (int idx = name.Length - 1; idx >= 0; idx--)
            {
                retVal += ((name[idx] - 'A') + 1) * sigVal;
                sigVal *= 26;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the formula for a sheet.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <returns>The sheet formula.</returns>
        private static string GetFormula(IWorksheetClient sheet)
        {
            // The sheet name is always quoted and its quotes doubled, so names with spaces or
            // quotes produce a valid reference such as ='Q1 Data'!.
            return
                new StringBuilder()
                    .Append('=')
                    .Append(SingleQuote)
                    .Append(sheet.SheetName.Replace(SingleQuote, "''"))
                    .Append(SingleQuote)
                    .Append('!')
                    .ToString();
        }

        private static CellLocationInfo CreateLocationInfo(string bookName, SheetInfo sheetInfo,
            CellAddress newCellAddress, LocationInfoIdentity identity, LocationCategory locationCategory)
        {
            switch (identity)
            {
                case var _ when identity == LocationInfo.RowLocationInfoIdentity:
                    return new RowLocationInfo(newCellAddress.Row, sheetInfo, bookName, locationCategory);
                case var _ when identity == LocationInfo.ColumnLocationInfoIdentity:
                    return new ColumnLocationInfo(newCellAddress.Column, sheetInfo, bookName, locationCategory);
                case var _ when identity == LocationInfo.CellLocationInfoIdentity:
                    return new CellLocationInfo(newCellAddress, sheetInfo, bookName, locationCategory);
            }

            // An unknown identity yields a cell location with an empty address.
            return new CellLocationInfo(CellAddress.Empty, sheetInfo, bookName, locationCategory);
        }

        /// <summary>
        /// Gets the location type range information.
        /// </summary>
        /// <param name="sheetKey">The sheet key.</param>
        /// <param name="hiddenSheet">The hidden sheet.</param>
        /// <param name="create">if set to <c>true</c> [create].</param>
        /// <returns>Location type range information.</returns>
        private IEnumerable<LocationTypeRangeInfo> GetLocationTypeRange(Guid sheetKey, IWorksheetClient hiddenSheet, bool create)
        {
            return GetLocationTypeRange(sheetKey, hiddenSheet, create, new[]
            {
                LocationInfo.RowLocationInfoIdentity, LocationInfo.ColumnLocationInfoIdentity, LocationInfo.CellLocationInfoIdentity
            });
        }

        /// <summary>
        /// Gets the location type range information.
        /// </summary>
        /// <param name="sheetKey">The sheet key.</param>
        /// <param name="hiddenSheet">The hidden sheet.</param>
        /// <param name="create">if set to <c>true</c> [create].</param>
        /// <param name="locationIdentity">The identities.</param>
        /// <returns>Location type range information.</returns>
        private LocationTypeRangeInfo GetLocationTypeRange(Guid sheetKey, IWorksheetClient hiddenSheet, bool create, LocationInfoIdentity locationIdentity)
        {
            return GetLocationTypeRange(sheetKey, hiddenSheet, create, new[] { locationIdentity })?.FirstOrDefault();
        }

        /// <summary>
        /// Gets the location type range information.
        /// </summary>
        /// <param name="sheetKey">The sheet key.</param>
        /// <param name="hiddenSheet">The hidden sheet.</param>
        /// <param name="create">if set to <c>true</c> [create].</param>
        /// <param name="identities">The identities.</param>
        /// <returns>Location type range information.</returns>
        private IEnumerable<LocationTypeRangeInfo> GetLocationTypeRange(Guid sheetKey, IWorksheetClient hiddenSheet, bool create, params LocationInfoIdentity[] identities)
        {
            // The hidden sheet is dereferenced here, so a null hidden sheet throws once the
            // sequence is enumerated.
            int maxRow = hiddenSheet.MaximumNumberOfRows;

            foreach (var identity in identities)
            {
                int? cellReferenceInfoColumn = hiddenSheetClient.GetRegionStartColumn(sheetKey, hiddenSheet, identity, create);

                if (cellReferenceInfoColumn.HasValue)
                {
                    int lastRow = hiddenSheet.GetLastUsedRowForRange(new RangeInfo(BindingDataStartRow, cellReferenceInfoColumn.Value, maxRow, cellReferenceInfoColumn.Value));

                    // A region holding no rows below row 5 yields nothing, so callers see null or
                    // an empty sequence.
                    if (lastRow >= BindingDataStartRow)
                    {
                        yield return new LocationTypeRangeInfo()
                        {
                            StartRow = BindingDataStartRow,
                            EndRow = lastRow,
                            FormulaColumn = cellReferenceInfoColumn.Value,
                            KeyColumn = cellReferenceInfoColumn.Value + 1,
                            LocationInfoIdentity = identity,
                        };
                    }
                }
            }
        }

        #endregion

        private void ExecuteNonCalculateAction(Action action)
        {
            try
            {
                // The flag is resumed in finally, so an exception inside the action cannot leave
                // calculate events suppressed.
                this.calculateSuppression.Suppress();

                action();
            }
            finally
            {
                this.calculateSuppression.Resume();
            }
        }

        #region Nested type: Documentation

        /// <summary>
        /// A range type.
        /// Contains information about the hidden sheet type range information.
        /// </summary>
        private class LocationTypeRangeInfo
        {
            /// <summary>
            /// Gets or sets the start row index.
            /// </summary>
            /// <value>The start row.</value>
            public int StartRow { get; set; }

            /// <summary>
            /// Gets or sets the end row index.
            /// </summary>
            /// <value>The end row.</value>
            public int EndRow { get; set; }

            /// <summary>
            /// Gets or sets the start column with formulas index.
            /// </summary>
            /// <value>The start column with formulas index.</value>
            public int FormulaColumn { get; set; }

            /// <summary>
            /// Gets or sets the start column with keys index.
            /// </summary>
            /// <value>The start column with keys index.</value>
            public int KeyColumn { get; set; }

            /// <summary>
            /// Gets or sets the location info identity.
            /// </summary>
            /// <value>The location info identity.</value>
            public LocationInfoIdentity LocationInfoIdentity { get; set; }

            /// <summary>
            /// A single-column address over the stored rows, used as the FORMULATEXT and INDEX
            /// target.
            /// </summary>
            public string FormulaAddress => ExcelAddressHelper.GetAddress(new CellAddress(StartRow, FormulaColumn), new CellAddress(EndRow, FormulaColumn));

            public string KeyAddress => ExcelAddressHelper.GetAddress(new CellAddress(StartRow, KeyColumn), new CellAddress(EndRow, KeyColumn));
        }

        #endregion
    }
}
