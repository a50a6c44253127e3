/*
 * Wraps one Excel interop worksheet behind the synchronous and asynchronous worksheet-client
 * interfaces. Every Async member does its work at once on the calling thread and returns a
 * completed task, so it must be called where the COM sheet may be used. The three events hook the
 * sheet's COM events only while they have listeners, turn the COM callbacks into library event
 * arguments, and keep the last selection as shared state. Location-based members first check that
 * a location belongs to this sheet, then map Row, Column and Cell locations to whole rows, whole
 * columns or single cells. Insert and delete members order their work so that earlier changes do
 * not move later targets, and several of them log COM failures and return false.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.Common.Office.Excel;
    using ElvaVio.OfficeConnect.Clients.Excel;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using Microsoft.Office.Interop.Excel;
    using Range = Microsoft.Office.Interop.Excel.Range;

    /// <summary>
    /// <see cref="IWorksheetClient"/>, <see cref="IWorksheetClientAsync"/> implementation for excel (Vsto).
    /// </summary>
    public class WorksheetClient : IWorksheetClient, IWorksheetClientAsync
    {
        /// <summary>
        /// Excel's limit for the length of a sheet name.
        /// </summary>
        private const int MaxSheetNameLength = 31;

        /// <summary>
        /// The characters Excel does not allow in a sheet name.
        /// </summary>
        private static readonly char[] InvalidSheetNameCharacters = { ':', '\\', '/', '?', '*', '[', ']' };

        /// <summary>
        /// The sheet that every member reads or changes; it is set once by the constructor and is
        /// never null.
        /// </summary>
        private readonly Worksheet worksheet;

        /// <summary>
        /// Backing delegates of the three events. A null delegate means nobody listens, and the
        /// accessors use that to decide when to hook or unhook the matching COM event.
        /// </summary>
        private EventHandler<SelectionChangedEventArgs> selectionChanged;
        private EventHandler<WorksheetChangedEventArgs> sheetChanged;
        private EventHandler<WorksheetChangedEventArgs> sheetCalculated;
        /// <summary>
        /// The selection that the next SelectionChanged event reports as the previous one. It
        /// starts empty and changes only in OnSelectionChange, so it is updated only while
        /// SelectionChanged has listeners, and it keeps its value when the last handler is removed.
        /// </summary>
        private IEnumerable<ILocationInfo> previousSelection = Enumerable.Empty<ILocationInfo>();

        /// <summary>
        /// Initializes a new instance of the <see cref="WorksheetClient"/> class.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        public WorksheetClient(Worksheet worksheet)
        {
            this.worksheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
        }

        /// <inheritdoc />
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged
        {
            add
            {
                // The sheet event is hooked only while someone listens, so the many short-lived
                // clients of one sheet do not keep handlers on it.
                if (this.selectionChanged == null)
                {
                    ((DocEvents_Event)this.worksheet).SelectionChange += this.OnSelectionChange;
                }

                // The handler is combined after the null check, so the check sees the state from
                // before this add. Adding the same handler twice registers it twice, and it must
                // then be removed twice.
                this.selectionChanged += value;
            }

            remove
            {
                // The handler is removed first, so the check below tells whether it was the last
                // one. Removing a handler that was never added leaves both the delegate and the
                // COM hook unchanged.
                this.selectionChanged -= value;
                if (this.selectionChanged == null)
                {
                    ((DocEvents_Event)this.worksheet).SelectionChange -= this.OnSelectionChange;
                }
            }
        }

        /// <inheritdoc />
        public event EventHandler<WorksheetChangedEventArgs> SheetChanged
        {
            add
            {
                // This is the same lazy hooking as for SelectionChanged, here for the sheet's
                // Change event.
                if (this.sheetChanged == null)
                {
                    ((DocEvents_Event)this.worksheet).Change += this.OnChange;
                }

                this.sheetChanged += value;
            }

            remove
            {
                this.sheetChanged -= value;
                if (this.sheetChanged == null)
                {
                    ((DocEvents_Event)this.worksheet).Change -= this.OnChange;
                }
            }
        }

        /// <inheritdoc />
        public event EventHandler<WorksheetChangedEventArgs> SheetCalculated
        {
            add
            {
                // This is the same lazy hooking again, for the sheet's Calculate event.
                if (this.sheetCalculated == null)
                {
                    ((DocEvents_Event)this.worksheet).Calculate += this.OnCalculate;
                }

                this.sheetCalculated += value;
            }

            remove
            {
                this.sheetCalculated -= value;
                if (this.sheetCalculated == null)
                {
                    ((DocEvents_Event)this.worksheet).Calculate -= this.OnCalculate;
                }
            }
        }

        /// <inheritdoc />
        public int FirstColumn => WorksheetConstants.FallbackFirstColumn;

        /// <inheritdoc />
        public IGridPresenter GridPresenter => new ExcelGridPresenter(this.worksheet);

        /// <inheritdoc />
        IGridPresenterAsync IWorksheetClientAsync.GridPresenter => this.GridPresenter;

        /// <inheritdoc />
        public string SheetName
        {
            get => this.worksheet.Name;
            set
            {
                // Setting the current name returns before validation, so a name equal to the
                // sheet's name is accepted as it is. The comparison is ordinal, so a change of
                // letter case alone goes on through the checks and is written.
                if (string.Equals(this.worksheet.Name, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Null and blank names fail the first test before Length is read. For example,
                // "Sales/Costs" fails on the '/', and a 32-character name fails on length. A name
                // already used by another sheet is not checked here and is left to Excel.
                if (string.IsNullOrWhiteSpace(value) || value.Length > MaxSheetNameLength || value.IndexOfAny(InvalidSheetNameCharacters) >= 0)
                {
                    throw new ArgumentException("The sheet name is not valid: " + value, nameof(value));
                }

                this.worksheet.Name = value;
            }
        }

        /// <inheritdoc />
        public int Index => this.worksheet.Index;

        /// <inheritdoc />
        public bool IsReportingSheet => this.GetSheetId() != Guid.Empty;

        /// <inheritdoc />
        public int MaximumNumberOfRows => this.worksheet.Rows.Count;

        /// <inheritdoc />
        public int MaximumNumberOfColumns => this.worksheet.Columns.Count;

        /// <inheritdoc />
        public int LastUsedRow
        {
            get
            {
                Range usedRange = this.worksheet.UsedRange;
                // The used range may start below row 1, so the last row is its first row plus its
                // row count minus one. For example, a used range of C5:F12 gives 5 + 8 - 1 = 12,
                // and an empty sheet, whose used range is A1, gives 1.
                return usedRange.Row + usedRange.Rows.Count - 1;
            }
        }

        /// <inheritdoc />
        public int LastUsedColumn
        {
            get
            {
                Range usedRange = this.worksheet.UsedRange;
                // The same arithmetic applies to columns: C5:F12 gives 3 + 4 - 1 = 6.
                return usedRange.Column + usedRange.Columns.Count - 1;
            }
        }

        /// <inheritdoc />
        public string BookName => ((Workbook)this.worksheet.Parent).FullName;

        /// <inheritdoc />
        public IGridFormatter GridFormatter => new GridFormatter(new RangeHelper(this.worksheet));

        /// <inheritdoc />
        public ILocationProvider WorksheetLocationProvider => new LocationProvider(this.worksheet.Application);

        /// <inheritdoc />
        public bool IsProtected => this.worksheet.ProtectContents;

        /// <inheritdoc />
        public SheetType SheetType
        {
            get
            {
                // A sheet that has a reporting key counts as Reporting even if it also carries the
                // planning property.
                if (this.IsReportingSheet)
                {
                    return SheetType.Reporting;
                }

                // Only the presence of the planning custom property counts here, not its value.
                return this.worksheet.GetCustomProperty(WorksheetConstants.PlanningSheetProperty) != null ? SheetType.Planning : SheetType.None;
            }
        }

        /// <inheritdoc />
        public IFilterClient GetExcelFilterClient()
        {
            return new ExcelFilterClient(this.worksheet);
        }

        /// <inheritdoc />
        public IEmptyGridPresenter GetEmptyGridPresenter()
        {
            return new EmptyGridPresenter(this.worksheet);
        }

        /// <inheritdoc />
        public IEmptyGridPresenter GetEmptyGridPresenter(ISpreadsheetApplicationClient applicationClient)
        {
            return new EmptyGridPresenter(this.worksheet, applicationClient);
        }

        /// <inheritdoc />
        public IGridValueProvider GetGridValueProvider(RangeInfo rangeInfo)
        {
            return new GridValueProvider(new RangeValueProvider(this.worksheet), rangeInfo);
        }

        /// <inheritdoc />
        public Guid GetSheetId()
        {
            // A sheet without a key reads as Guid.Empty, which IsReportingSheet and IsInThisSheet
            // treat as having no key.
            return this.worksheet.GetReportingSheetKey() ?? Guid.Empty;
        }

        /// <inheritdoc />
        public void SetSheetId(Guid value)
        {
            this.worksheet.SetReportingSheetKey(value);
        }

        /// <inheritdoc />
        public string GetSheetIdentifier()
        {
            // The workbook client looks sheets up by this identifier as by their name.
            return this.worksheet.Name;
        }

        /// <inheritdoc />
        public void Focus()
        {
            this.worksheet.Activate();
        }

        /// <inheritdoc />
        public void SelectCell(int row, int column)
        {
            this.worksheet.GetRange(row, column).Select();
        }

        /// <inheritdoc />
        public void SelectLocation(ILocationInfo locationInfo)
        {
            Throw.IfNull(locationInfo, nameof(locationInfo));

            // Locations on other sheets are skipped without an error.
            if (!this.IsInThisSheet(locationInfo))
            {
                return;
            }

            // GetLocationRange returns null for a cell location with an empty address or a zero
            // row or column, and then nothing is selected.
            this.GetLocationRange(locationInfo)?.Select();
        }

        /// <inheritdoc />
        public void SelectRegion(ILocationInfo first, ILocationInfo second)
        {
            Throw.IfNull(first, nameof(first));
            Throw.IfNull(second, nameof(second));

            CellAddress firstAddress = first.GetCellAddress();
            CellAddress secondAddress = second.GetCellAddress();
            // If either address is empty, nothing is selected. Unlike SelectLocation, this method
            // does not check which sheet the locations belong to.
            if (firstAddress.IsEmpty || secondAddress.IsEmpty)
            {
                return;
            }

            this.worksheet.Range[ExcelAddressHelper.GetAddress(firstAddress, secondAddress)].Select();
        }

        /// <inheritdoc />
        public void InsertRows(int baseRow, int count)
        {
            // A count of zero or less changes nothing, so the formula fill is skipped as well.
            if (count < 1)
            {
                return;
            }

            // The new rows go below baseRow. For example, baseRow 4 with count 3 inserts rows 5 to
            // 7 and moves the old row 5 down to row 8.
            this.worksheet.GetRange(baseRow + 1, 1, baseRow + count, 1).EntireRow.Insert(XlInsertShiftDirection.xlShiftDown);
            // The formula cells of baseRow are always copied into the new rows here, whereas
            // InsertRowsOrColumns copies them only when asked to.
            this.FillFormulas(baseRow, count, true);
        }

        /// <inheritdoc />
        public Task InsertRowsAsync(int baseRow, int count)
        {
            this.InsertRows(baseRow, count);
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public void InsertColumns(int baseColumn, int count)
        {
            if (count < 1)
            {
                return;
            }

            // The new columns go right of baseColumn. For example, baseColumn 2 with count 2
            // inserts columns 3 and 4 and moves the old column 3 to column 5.
            this.worksheet.GetRange(1, baseColumn + 1, 1, baseColumn + count).EntireColumn.Insert(XlInsertShiftDirection.xlShiftToRight);
            this.FillFormulas(baseColumn, count, false);
        }

        /// <inheritdoc />
        public void Delete(IEnumerable<ILocationInfo> locations)
        {
            Throw.IfNull(locations, nameof(locations));

            // Bottom-right locations go first, so deleting one does not move the ones still to
            // be deleted.
            foreach (ILocationInfo location in locations.Where(this.IsInThisSheet)
                .OrderByDescending(l => l.GetCellAddress().Row)
                .ThenByDescending(l => l.GetCellAddress().Column))
            {
                // For example, with row locations 3 and 7, row 7 is deleted first and row 3 stays
                // where it was. Deleting row 3 first would have moved the old row 7 up to row 6.
                CellAddress address = location.GetCellAddress();
                switch (location.GetCellType())
                {
                    case LocationType.Row:
                        this.worksheet.GetRange(address.Row, 1).EntireRow.Delete(XlDeleteShiftDirection.xlShiftUp);
                        break;
                    case LocationType.Column:
                        this.worksheet.GetRange(1, address.Column).EntireColumn.Delete(XlDeleteShiftDirection.xlShiftToLeft);
                        break;
                    default:
                        // Only a cell location with an empty address is skipped. Row and column
                        // locations are deleted without that check.
                        if (!address.IsEmpty)
                        {
                            this.worksheet.GetRange(address.Row, address.Column).Delete(XlDeleteShiftDirection.xlShiftUp);
                        }

                        break;
                }
            }
        }

        /// <inheritdoc />
        public void DeleteSheet()
        {
            var application = this.worksheet.Application;
            // The user's setting is saved so that the finally block restores it even when the
            // deletion throws, for example when Excel refuses to delete the sheet.
            bool displayAlerts = application.DisplayAlerts;
            try
            {
                // Excel asks the user before deleting a sheet; the client deletes without asking.
                application.DisplayAlerts = false;
                this.worksheet.Delete();
            }
            finally
            {
                application.DisplayAlerts = displayAlerts;
            }
        }

        /// <inheritdoc />
        public Task DeleteSheetAsync()
        {
            this.DeleteSheet();
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public bool InsertRowsOrColumnsAfter(ILocationInfo location, int count, bool fillFormulas)
        {
            // An offset of 1 inserts after the location's row or column. The variant below uses
            // offset 0, which inserts at the location and pushes it down or to the right.
            return this.InsertRowsOrColumns(location, count, fillFormulas, 1);
        }

        /// <inheritdoc />
        public bool InsertRowsOrColumns(ILocationInfo location, int count, bool fillFormulas)
        {
            return this.InsertRowsOrColumns(location, count, fillFormulas, 0);
        }

        /// <inheritdoc />
        public bool InsertRowsOrColumnsAfter(ILocationInfo location, int count)
        {
            // This overload never copies formulas into the inserted rows or columns.
            return this.InsertRowsOrColumnsAfter(location, count, false);
        }

        /// <inheritdoc />
        public void SetVisibility(IEnumerable<CellAddress> address, bool isVisible)
        {
            Throw.IfNull(address, nameof(address));

            foreach (CellAddress cellAddress in address)
            {
                // Only whole rows (column 0) and whole columns (row 0) can be hidden.
                if (cellAddress.Column == 0 && cellAddress.Row > 0)
                {
                    // Each whole row or column is hidden when isVisible is false and shown when it
                    // is true. Addresses with both parts nonzero, or both zero, are ignored.
                    this.worksheet.GetRange(cellAddress.Row, 1).EntireRow.Hidden = !isVisible;
                }
                else if (cellAddress.Row == 0 && cellAddress.Column > 0)
                {
                    this.worksheet.GetRange(1, cellAddress.Column).EntireColumn.Hidden = !isVisible;
                }
            }
        }

        /// <inheritdoc />
        public Task SetVisibilityAsync(IEnumerable<CellAddress> address, bool isVisible)
        {
            this.SetVisibility(address, isVisible);
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public bool HasFormula(CellAddress address)
        {
            // HasFormula comes back as an object. Equals(true) makes anything other than a boxed
            // true, such as null, read as false.
            return this.worksheet.GetRange(address.Row, address.Column).HasFormula.Equals(true);
        }

        /// <inheritdoc />
        public RowColumnRangeCollection<T> Sort<T>(RowColumnRangeCollection<T> ranges)
            where T : IEquatable<T>
        {
            return new SortHelper<T>(this.worksheet).SortRanges(ranges);
        }

        /// <inheritdoc />
        public int GetIndentLevel(CellAddress address)
        {
            // IndentLevel also comes back as an object, so it is converted with the invariant
            // culture.
            return Convert.ToInt32(this.worksheet.GetRange(address.Row, address.Column).IndentLevel, CultureInfo.InvariantCulture);
        }

        /// <inheritdoc />
        public void SetIndentLevel(IEnumerable<CellAddress> addresses, int indentLevel)
        {
            // Null or empty addresses leave the sheet unchanged.
            if (addresses.IsNullOrEmpty())
            {
                return;
            }

            // Every range that RangeHelper returns for the addresses gets the same indent level.
            foreach (Range range in new RangeHelper(this.worksheet).GetCellRanges(addresses))
            {
                range.IndentLevel = indentLevel;
            }
        }

        /// <inheritdoc />
        public IRangeClient GetRangeClient(IEnumerable<Location> locations)
        {
            // Null or empty input throws. Locations with empty addresses are dropped before the
            // range is built.
            Throw.IfNullOrEmpty(locations, nameof(locations));

            Range range = new RangeHelper(this.worksheet).GetCellsRange(locations.Select(l => l.GetCellAddress()).Where(a => !a.IsEmpty));
            // If no range could be built, the caller gets null rather than a client.
            return range == null ? null : new RangeClient(range);
        }

        /// <inheritdoc />
        public Task<string> EvaluateAsync(string formula)
        {
            // Worksheet.Evaluate works in the context of this sheet, so references without a sheet
            // name point to it.
            object result = this.worksheet.Evaluate(formula);

            // Excel gives an error value (#N/A, #VALUE! ...) as its Int32 error code; it is no text.
            return Task.FromResult(result is int ? null : Convert.ToString(result, CultureInfo.InvariantCulture));
        }

        /// <inheritdoc />
        public Task<string> GetSheetNameAsync()
        {
            return Task.FromResult(this.SheetName);
        }

        /// <inheritdoc />
        public Task SetSheetNameAsync(string newSheetName)
        {
            this.SheetName = newSheetName;
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task<SheetVisibility> GetSheetVisibilityAsync()
        {
            return Task.FromResult(this.worksheet.Visible.ToSheetSheetVisibility());
        }

        /// <inheritdoc />
        public Task SetSheetVisibilityAsync(SheetVisibility visibility)
        {
            this.worksheet.Visible = visibility.ToExcelValue();
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task<bool> IsProtectedAsync()
        {
            return Task.FromResult(this.IsProtected);
        }

        /// <inheritdoc />
        public Task<int> GetLastUsedColumnAsync()
        {
            return Task.FromResult(this.LastUsedColumn);
        }

        /// <inheritdoc />
        public Task<int> GetMaximumNumberOfColumnsAsync()
        {
            return Task.FromResult(this.MaximumNumberOfColumns);
        }

        /// <inheritdoc />
        public Task<int> GetLastUsedRowAsync()
        {
            return Task.FromResult(this.LastUsedRow);
        }

        /// <inheritdoc />
        public Task<int> GetMaximumNumberOfRowsAsync()
        {
            return Task.FromResult(this.MaximumNumberOfRows);
        }

        /// <inheritdoc />
        public Task<int> GetLastUsedRowForRangeAsync(RangeInfo rangeInfo)
        {
            // A range with nothing in it gives the row above its start.
            int lastRow = rangeInfo.StartRow - 1;
            // Only the columns of the range are scanned, and the largest last row found in any of
            // them wins.
            for (int column = rangeInfo.StartColumn; column <= rangeInfo.EndColumn; column++)
            {
                // As Ctrl+Up does: from the bottom cell of the column up to the first cell with
                // something in it.
                Range bottom = this.worksheet.GetRange(rangeInfo.EndRow, column);
                // A filled bottom cell is itself the last cell of its column. Otherwise End(xlUp)
                // moves to the nearest filled cell above it, or to row 1 when the column is empty
                // above.
                Range last = IsEmptyCell(bottom) ? bottom.End[XlDirection.xlUp] : bottom;
                // A hit above StartRow, or an empty row 1, is rejected. For example, with rows 5
                // to 20 and columns B to C, where B is filled down to row 12 and C is empty, the
                // result is 12. If neither column has anything in rows 5 to 20, the result is 4.
                if (!IsEmptyCell(last) && last.Row >= rangeInfo.StartRow && last.Row > lastRow)
                {
                    lastRow = last.Row;
                }
            }

            return Task.FromResult(lastRow);
        }

        /// <inheritdoc />
        public Task ClearAllAsync()
        {
            // Clear removes both the contents and the formats of every cell on the sheet.
            this.worksheet.Cells.Clear();
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task ClearAsync(params RangeInfo[] ranges)
        {
            // A null array is treated as no ranges, and each range is cleared of contents and
            // formats.
            foreach (RangeInfo range in ranges ?? Array.Empty<RangeInfo>())
            {
                this.worksheet.GetRange(range.StartRow, range.StartColumn, range.EndRow, range.EndColumn).Clear();
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task<bool> DeleteAsync(DeleteDirection direction, params RangeInfo[] ranges)
        {
            // Each RangeInfo becomes an address string, and the string overload does the deletion.
            // A null array becomes an empty one, which yields false.
            return this.DeleteAsync(direction, (ranges ?? Array.Empty<RangeInfo>()).Select(r => ExcelAddressHelper.GetAddress(new CellAddress(r.StartRow, r.StartColumn), new CellAddress(r.EndRow, r.EndColumn))).ToArray());
        }

        /// <inheritdoc />
        public Task<bool> DeleteAsync(DeleteDirection direction, params string[] ranges)
        {
            // Null or empty input returns false without touching the sheet.
            if (ranges.IsNullOrEmpty())
            {
                return Task.FromResult(false);
            }

            XlDeleteShiftDirection shift = direction.ToExcelValue();
            try
            {
                // The ranges (each area of them) are deleted from the last one in the shift
                // direction back, so an earlier deletion does not move the cells of a later one.
                IEnumerable<Range> targets = ranges.Select(r => this.worksheet.Range[r]).SelectMany(r => Enumerable.Range(1, r.Areas.Count).Select(i => r.Areas[i])).ToList();
                // Deleting to the left goes from the rightmost column back; any other direction
                // goes from the bottom row up. For example, areas at rows 3 and 10 are deleted
                // with row 10 first.
                targets = direction == DeleteDirection.Left
                    ? targets.OrderByDescending(r => r.Column)
                    : targets.OrderByDescending(r => r.Row);
                foreach (Range range in targets)
                {
                    // If a deletion throws partway, the areas already deleted stay deleted, and
                    // the call still returns false.
                    range.Delete(shift);
                }

                return Task.FromResult(true);
            }
            catch (COMException e)
            {
                // Only COM errors are caught here; any other exception reaches the caller.
                Logger.LogException(e, "Unable to delete the ranges " + string.Join(",", ranges));
                return Task.FromResult(false);
            }
        }

        /// <inheritdoc />
        public Task<int> GetCellsCountAsync(RangeInfo range)
        {
            // Count is the number of cells; for example, rows 2 to 4 by columns 1 to 3 gives 9.
            return Task.FromResult(this.worksheet.GetRange(range.StartRow, range.StartColumn, range.EndRow, range.EndColumn).Count);
        }

        /// <inheritdoc />
        public Task<int> GetCellsCountAsync(string range)
        {
            return Task.FromResult(this.worksheet.Range[range].Count);
        }

        /// <inheritdoc />
        public Task<Guid> GetSheetIdAsync()
        {
            return Task.FromResult(this.GetSheetId());
        }

        /// <inheritdoc />
        public Task<bool> IsReportingSheetAsync()
        {
            return Task.FromResult(this.IsReportingSheet);
        }

        /// <inheritdoc />
        public Task<string> GetWorksheetPropertyAsync(string propertyName)
        {
            // Custom properties are read and written through a new WorksheetPropertiesClient on
            // each call.
            return new WorksheetPropertiesClient(this.worksheet.CustomProperties).GetValueAsync<string>(propertyName);
        }

        /// <inheritdoc />
        public Task SetWorksheetPropertyAsync(string propertyName, string value)
        {
            return new WorksheetPropertiesClient(this.worksheet.CustomProperties).SetValueAsync(propertyName, value);
        }

        /// <inheritdoc />
        public Task RemoveReportingSheetPropertiesAsync()
        {
            var propertiesClient = new WorksheetPropertiesClient(this.worksheet.CustomProperties);
            // Only these three named properties are removed, and any other custom properties of
            // the sheet stay.
            propertiesClient.RemoveProperty(WorksheetConstants.SheetIdPropertyName);
            propertiesClient.RemoveProperty(CustomPropertyNames.CustomXmlPartId);
            propertiesClient.RemoveProperty(WorksheetConstants.CellReferenceIdPropertyName);
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task InitializeLocationMapAsync()
        {
            // The General number format is applied to every cell of the sheet, not just the used
            // range.
            this.worksheet.Cells.NumberFormat = "General";
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task SetSheetIdAsync(Guid value)
        {
            this.SetSheetId(value);
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task<int> GetSheetIndexAsync()
        {
            return Task.FromResult(this.Index);
        }

        /// <inheritdoc />
        public Task<IEnumerable<CellAddress>> GetFormulaCellsAsync(IEnumerable<CellAddress> cellAddresses, CancellationToken cancellation)
        {
            // ToList runs the lazy query here, so all the sheet work is done before the completed
            // task is returned rather than when the caller enumerates.
            return Task.FromResult<IEnumerable<CellAddress>>(new RangeHelper(this.worksheet).GetFormulaCells(cellAddresses, cancellation).ToList());
        }

        private static bool IsEmptyCell(Range cell)
        {
            // For a cell without a formula, Formula returns its constant value as text. A cell
            // therefore reads as empty only when it holds neither a formula nor a value.
            return string.IsNullOrEmpty(Convert.ToString(cell.Formula, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Inserts rows (or columns) at the row (or column) of the location, or after it, and fills
        /// the formulas of the row (or column) above (or left) into them when asked to.
        /// </summary>
        private bool InsertRowsOrColumns(ILocationInfo location, int count, bool fillFormulas, int offset)
        {
            Throw.IfNull(location, nameof(location));
            // A count below 1 returns false without touching the sheet.
            if (count < 1)
            {
                return false;
            }

            CellAddress address = location.GetCellAddress();
            try
            {
                switch (location.GetCellType())
                {
                    case LocationType.Row:
                    // A cell location with a row number counts as its row. A cell with row 0 falls
                    // through to the default case and returns false.
                    case LocationType.Cell when address.Row > 0:
                        // For example, row 6 with offset 1 and count 2 inserts rows 7 and 8 and
                        // can fill them from row 6. With offset 0 it inserts rows 6 and 7, moves
                        // the old row 6 to row 8, and fills from row 5.
                        int row = address.Row + offset;
                        this.worksheet.GetRange(row, 1, row + count - 1, 1).EntireRow.Insert(XlInsertShiftDirection.xlShiftDown);
                        // Row 1 has no row above it, so there is nothing to copy from.
                        if (fillFormulas && row > 1)
                        {
                            this.FillFormulas(row - 1, count, true);
                        }

                        return true;
                    case LocationType.Column:
                        // Columns follow the same arithmetic: column 3 with offset 1 and count 2
                        // inserts columns 4 and 5 and can fill them from column 3.
                        int column = address.Column + offset;
                        this.worksheet.GetRange(1, column, 1, column + count - 1).EntireColumn.Insert(XlInsertShiftDirection.xlShiftToRight);
                        if (fillFormulas && column > 1)
                        {
                            this.FillFormulas(column - 1, count, false);
                        }

                        return true;
                    default:
                        return false;
                }
            }
            catch (COMException e)
            {
                // If the fill fails after the insert has succeeded, the inserted rows or columns
                // stay, and the call still returns false.
                Logger.LogException(e, "Unable to insert rows or columns.");
                return false;
            }
        }

        /// <summary>
        /// Copies the formulas (and only the formulas) of the base row (or column) into the count
        /// rows (or columns) that follow it.
        /// </summary>
        private void FillFormulas(int baseIndex, int count, bool rows)
        {
            Range usedRange = this.worksheet.UsedRange;
            // In rows mode the scan runs across the columns up to the last used column; in columns
            // mode it runs down the rows up to the last used row. For example, a used range of
            // B2:E9 in rows mode gives 2 + 4 - 1 = 5, so columns 1 to 5 are scanned.
            int last = rows ? usedRange.Column + usedRange.Columns.Count - 1 : usedRange.Row + usedRange.Rows.Count - 1;
            for (int index = 1; index <= last; index++)
            {
                Range baseCell = rows ? this.worksheet.GetRange(baseIndex, index) : this.worksheet.GetRange(index, baseIndex);
                // Base cells holding constants or nothing are skipped, so the matching cells in
                // the new lines stay as the insert left them.
                if (!baseCell.HasFormula.Equals(true))
                {
                    continue;
                }

                if (rows)
                {
                    // FillDown copies the top cell of the range, the base row, into the count
                    // cells below it with relative references shifted. For example, with base 4
                    // and count 2, =A4*2 becomes =A5*2 and =A6*2.
                    this.worksheet.GetRange(baseIndex, index, baseIndex + count, index).FillDown();
                }
                else
                {
                    // FillRight does the same from the base column into the count cells to its
                    // right.
                    this.worksheet.GetRange(index, baseIndex, index, baseIndex + count).FillRight();
                }
            }
        }

        private bool IsInThisSheet(ILocationInfo locationInfo)
        {
            SheetInfo sheetInfo = locationInfo.GetSheetInfo();
            // When the location carries a sheet key, only the key decides, and the name is
            // ignored.
            if (sheetInfo.SheetKey != Guid.Empty)
            {
                return sheetInfo.SheetKey == this.GetSheetId();
            }

            // Without a key, a location with no sheet name counts as this sheet, and names match
            // without regard to case, as Excel sheet names do.
            return string.IsNullOrEmpty(sheetInfo.SheetName) || string.Equals(sheetInfo.SheetName, this.worksheet.Name, StringComparison.OrdinalIgnoreCase);
        }

        private Range GetLocationRange(ILocationInfo locationInfo)
        {
            CellAddress address = locationInfo.GetCellAddress();
            switch (locationInfo.GetCellType())
            {
                case LocationType.Row:
                    return this.worksheet.GetRange(address.Row, 1).EntireRow;
                case LocationType.Column:
                    return this.worksheet.GetRange(1, address.Column).EntireColumn;
                default:
                    // A cell address with a zero row or column has no single cell, so null is
                    // returned and callers do nothing.
                    return address.IsEmpty || address.Row == 0 || address.Column == 0 ? null : this.worksheet.GetRange(address.Row, address.Column);
            }
        }

        private void OnSelectionChange(Range target)
        {
            // The selection is read from the sheet rather than from the target, and ToList
            // snapshots it so the stored previous selection cannot change later.
            IEnumerable<ILocationInfo> newSelection = ExcelLocationHelper.GetSelectedLocations(this.worksheet).ToList();
            IEnumerable<ILocationInfo> previous = this.previousSelection;
            // The selection is stored before the event is raised, so the next event reports it as
            // the previous one even if a handler throws.
            this.previousSelection = newSelection;
            this.selectionChanged?.Invoke(this, new SelectionChangedEventArgs(newSelection, previous, false));
        }

        private void OnChange(Range target)
        {
            // Only the changed range is passed on, wrapped in a new RangeClient.
            this.sheetChanged?.Invoke(this, new WorksheetChangedEventArgs(new RangeClient(target)));
        }

        private void OnCalculate()
        {
            // A calculation can change any formula of the sheet, so the whole used range is handed on.
            this.sheetCalculated?.Invoke(this, new WorksheetChangedEventArgs(new RangeClient(this.worksheet.UsedRange)));
        }
    }
}
