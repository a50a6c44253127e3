/*
 * Checks a planning sheet's pending row edits with the server before they are sent, and returns
 * messages for rows or cells that fail the secured-dimension, required-column or checkbox-column
 * checks. The constructor sets up a set of secured dimension codes, built on first use, and reads
 * a concurrency cap from app settings. ValidateDimensionChanges checks the sheet type and change
 * state first. GetRowChanges and GetChangesToCheck then choose which changed cells each row sends,
 * and CreateCell converts values for numeric columns. ValidateRows sends each row's cells through
 * CsvUpdate in parallel and maps the row and column IDs in the response back to Excel positions.
 */
namespace ElvaVio.Planning.ExcelAddIn
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Planning.Sheets;
    using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
    using ElvaVio.Planning.Client;
    using ElvaVio.Planning.Client.ExcelPlanning;
    using Instance = ElvaVio.Common.Instance;
    using PlanningClientException = ElvaVio.OfficeConnect.Planning.Sheets.PlanningClientException;

    /// <summary>
    /// Validates sheet updates before sending.
    /// </summary>
    public class SheetUpdateValidator
    {
        /// <summary>
        /// Code added to the secured set when a secured dimension has the Plan type, so a change
        /// keyed "plan" is checked.
        /// </summary>
        private const string PlanDriverId = "plan";
        /// <summary>
        /// On modeled sheets, change keys starting with this prefix are treated as driver columns
        /// rather than dimensions.
        /// </summary>
        private const string DriverIdPrefix = "dr";
        /// <summary>
        /// Formats a secured dimension's Id into the key used in change lists, e.g. Id 5 becomes
        /// "dim5".
        /// </summary>
        private const string DimensionStringFormat = "dim{0}";
        private readonly ISheet sheet;
        private readonly Instance instance;
        private readonly IConnectionInfoProvider connectionInfoProvider;
        private readonly IPlanningElementProvider elementProvider;
        private readonly string excelSheetName;
        private readonly int maxConcurrentCellValueUpdateRequests;
        /// <summary>
        /// Holds the change keys that count as secured, in the same form as the
        /// DriversAndDimensions keys, so lookups are plain set membership.
        /// </summary>
        private readonly Lazy<HashSet<string>> securedDimensionCodes;

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetUpdateValidator"/> class.
        /// </summary>
        /// <param name="sheet"><see cref="ISheet"/> to validate</param>
        /// <param name="instance"><see cref="Instance"/></param>
        /// <param name="connectionInfoProvider"><see cref="IConnectionInfoProvider"/></param>
        /// <param name="elementProvider"><see cref="IPlanningElementProvider"/></param>
        /// <param name="excelSheetName">Sheet name</param>
        public SheetUpdateValidator(ISheet sheet, Instance instance, IConnectionInfoProvider connectionInfoProvider, IPlanningElementProvider elementProvider, string excelSheetName)
        {
            this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            this.instance = instance ?? throw new ArgumentNullException(nameof(instance));
            this.connectionInfoProvider = connectionInfoProvider ?? throw new ArgumentNullException(nameof(connectionInfoProvider));
            this.elementProvider = elementProvider ?? throw new ArgumentNullException(nameof(elementProvider));
            this.excelSheetName = excelSheetName;
            // The set is built once, on first read, and the export call is made only when the
            // instance secures elements; passing false makes the Lazy not thread-safe.
            this.securedDimensionCodes = new Lazy<HashSet<string>>(
                () =>
                {
                    HashSet<string> codes = new HashSet<string>();
                    // With unsecured elements the set stays empty, and GetRowChanges then yields
                    // nothing at all for standard sheets.
                    if (!this.instance.AreElementsSecured)
                    {
                        return codes;
                    }

                    // Only Dimension and Plan entries add codes; secured dimensions of any other
                    // type are ignored.
                    foreach (SecuredDimension dimension in this.elementProvider.ExportSecuredDimensions(this.instance.GetInstanceCode(), SecuredDimensionsFilterByType.Secured, this.connectionInfoProvider))
                    {
                        if (dimension.DimensionType == SecuredDimensionType.Dimension)
                        {
                            codes.Add(string.Format(CultureInfo.InvariantCulture, DimensionStringFormat, dimension.Id));
                        }
                        else if (dimension.DimensionType == SecuredDimensionType.Plan)
                        {
                            codes.Add(PlanDriverId);
                        }
                    }

                    return codes;
                },
                false);

            // A missing or non-integer setting falls back to 10; a value below 1 is later treated
            // as no limit.
            if (!int.TryParse(ConfigurationManager.AppSettings["MaxConcurrentCellValueUpdateRequests"], out this.maxConcurrentCellValueUpdateRequests))
            {
                this.maxConcurrentCellValueUpdateRequests = 10; //default value
            }
        }

        /// <summary>
        /// Validates the dimension changes.
        /// </summary>
        /// <returns>A list of message indicating validation failures</returns>
        public IEnumerable<DocumentMessage> ValidateDimensionChanges()
        {
            return this.ValidateDimensionChanges(CancellationToken.None);
        }

        /// <summary>
        /// Validates the dimension changes.
        /// </summary>
        /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
        /// <returns>A list of message indicating validation failures</returns>
        public IEnumerable<DocumentMessage> ValidateDimensionChanges(CancellationToken cancellationToken)
        {
            // Returns null, not an empty sequence, when there is nothing to check: no change list,
            // no changes, a sheet that is neither standard nor modeled, or no dimension and driver
            // columns. Callers must handle null.
            if (this.sheet.ChangeList?.HasChanges != true || (!IsStandardSheet() && !IsModeledSheet()) || !this.sheet.HasDimensionAndDriverColumns)
            {
                return null;
            }

            // The rows come from a lazy iterator, so the cell selection runs as the sequence is
            // enumerated.
            IEnumerable<IEnumerable<Cell>> rowChangeCells = this.GetRowChanges();
            if (!rowChangeCells.IsNullOrEmpty())
            {
                return this.ValidateRows(rowChangeCells, cancellationToken);
            }

            return null;
        }

        /// <summary>
        /// Yields one list of cells per changed row, and each list becomes one server request in
        /// ValidateRows.
        /// </summary>
        private IEnumerable<IEnumerable<Cell>> GetRowChanges()
        {
            // A standard sheet with no secured codes has nothing the server needs to check, so no
            // rows are produced.
            if (IsStandardSheet() && this.securedDimensionCodes.Value.Count == 0)
            {
                yield break;
            }

            // Records whether any row produced cells, so the single-cell fallback below runs only
            // when none did.
            bool cellsReturned = false;
            foreach (KeyValuePair<string, RowChanges> row in this.sheet.ChangeList.Rows.Where(r => r.Value?.Changes != null))
            {
                IEnumerable<Cell> changes = this.GetChangesToCheck(row.Key, row.Value);
                if (!changes.IsNullOrEmpty())
                {
                    cellsReturned = true;
                    yield return changes;
                }
            }

            // If we haven't found any cells to return, yield a change with a single cell so we can validate the "Required" column
            if (this.sheet.HasDimensionAndDriverColumns && !cellsReturned)
            {
                // Only the first row with a change list is used; its first change with a column ID
                // supplies the one cell sent.
                KeyValuePair<string, RowChanges> anyRow = this.sheet.ChangeList.Rows.Where(r => r.Value?.Changes != null).FirstOrDefault();
                // Changes whose ColumnId equals the default value are skipped, because the cell
                // needs a real column.
                var anyChange = anyRow.Value?.Changes.Where(c => c.ColumnId != default(ColumnId)).FirstOrDefault();
                if (anyChange != null)
                {
                    yield return new List<Cell>
                    {
                        this.CreateCell(anyRow.Key, anyChange.ColumnId.Value, anyChange.value),
                    };
                }
            }
        }

        /// <summary>
        /// Picks the cells in one row that need a server check. On standard sheets only secured
        /// keys are picked. On modeled sheets boolean drivers and secured dimensions are picked,
        /// plus the row's plain cell changes once a secured dimension has changed.
        /// </summary>
        private IEnumerable<Cell> GetChangesToCheck(string rowId, RowChanges rowChanges)
        {
            bool modeledRowHasSecuredDimChanges = false;

            // Evaluate the Changes that contain driver/dimension changes first because we need them to determine whether to bother validating the other cells
            foreach (Change change in rowChanges.Changes.OrderByDescending(c => c.HasDriversDims))
            {
                // Because of the descending sort, every driver/dimension change is seen before any
                // plain change, so the flag is final before plain changes are judged.
                if (change.HasDriversDims)
                {
                    foreach (KeyValuePair<string, CellChangeValue> cellValue in change.DriversAndDimensions)
                    {
                        // For example, on a standard sheet a "dim5" change is sent only if
                        // dimension 5 is in the secured set.
                        if (this.IsStandardSheet() && !this.securedDimensionCodes.Value.Contains(cellValue.Key))
                        {
                            continue;
                        }

                        if (this.IsModeledSheet())
                        {
                            // A driver key is never sent as a dimension: it is either skipped or
                            // sent once as a boolean, and the continue on the next branch prevents
                            // the second yield below.
                            if (cellValue.Key.StartsWith(DriverIdPrefix, StringComparison.Ordinal))
                            {
                                // Only need to evaluate secured boolean drivers in a modeled sheet
                                SheetBeans.Header header = this.sheet.GetGridCellHeader(new ColumnId(cellValue.Key));
                                if (header?.IsBoolean != true)
                                {
                                    continue;
                                }

                                yield return this.CreateCell(rowId, cellValue.Key, cellValue.Value?.New);
                                continue;
                            }
                            else if (this.securedDimensionCodes.Value.Contains(cellValue.Key))
                            {
                                // Marks the row so that its later non-driver changes are also sent
                                // for the secured-dimension check.
                                modeledRowHasSecuredDimChanges = true;
                            }
                        }

                        // Not a boolean column on a modeled sheet, return the cell for validation
                        yield return this.CreateCell(rowId, cellValue.Key, cellValue.Value?.New);
                    }
                }
                else if (modeledRowHasSecuredDimChanges)
                {
                    // Return this change's value to be validated as a potentially Secured dimension (modeled sheets only)
                    yield return this.CreateCell(rowId, change.ColumnId.Value, change.value);
                }
            }
        }

        /// <summary>
        /// Two grid sheet types count as standard; only the model builder type counts as modeled.
        /// </summary>
        private bool IsStandardSheet()
        {
            return this.sheet.PlanningSheetType == APSheetType.SPGridSheet || this.sheet.PlanningSheetType == APSheetType.SPAggregateFinanceSheet;
        }

        private bool IsModeledSheet()
        {
            return this.sheet.PlanningSheetType == APSheetType.ModelBuilderSheet;
        }

        /// <summary>
        /// Builds the cell sent to the server. Numeric columns get a double parsed with the current
        /// culture, so "12.5" becomes 12.5. Unparsable or null text becomes the string "0". Other
        /// columns keep the raw value, null included.
        /// </summary>
        private Cell CreateCell(string rowId, string columnId, string value)
        {
            if (this.sheet.IsColumnNumeric(columnId))
            {
                if (double.TryParse(value, out double numericValue))
                {
                    return new Cell(rowId, columnId, numericValue);
                }
                else
                {
                    return new Cell(rowId, columnId, "0");
                }
            }
            else
            {
                return new Cell(rowId, columnId, value);
            }
        }

        /// <summary>
        /// Runs one CsvUpdate per row's cell list on parallel threads, and collects the row-level,
        /// cell-level and checkbox messages from the responses.
        /// </summary>
        private IEnumerable<DocumentMessage> ValidateRows(IEnumerable<IEnumerable<Cell>> rowChanges, CancellationToken cancellationToken)
        {
            // Concurrent collections are needed because the loop body runs on several threads.
            // Keying by address with TryAdd keeps only the first message for each cell.
            ConcurrentDictionary<CellAddress, DocumentMessage> securedDimensionMessages = new ConcurrentDictionary<CellAddress, DocumentMessage>();
            ConcurrentDictionary<CellAddress, DocumentMessage> requiredDimensionMessages = new ConcurrentDictionary<CellAddress, DocumentMessage>();
            ConcurrentBag<DocumentMessage> checkboxColumnMessages = new ConcurrentBag<DocumentMessage>();

            // With the default 10, at most ten requests run at once; a setting of 0 or less
            // becomes -1, which removes the limit.
            ParallelOptions parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = this.maxConcurrentCellValueUpdateRequests < 1 ? -1 : this.maxConcurrentCellValueUpdateRequests,
                CancellationToken = cancellationToken,
            };

            ParallelLoopResult result = Parallel.ForEach(rowChanges, parallelOptions, (cellList, loopState) =>
            {
                // Checked before the request, after it, and at the end of the body, so a cancelled
                // run stops as soon as the current step allows.
                CheckForCancellation();
                CellValueUpdateResponse response = null;

                try
                {
                    // The whole cell list for one row goes in a single request, together with the
                    // sheet's version, serial, instance, sheet, level, account and view mode.
                    response = this.elementProvider.CsvUpdate(
                        this.sheet.VersionId,
                        this.connectionInfoProvider,
                        this.sheet.SerialId,
                        this.sheet.InstanceCode,
                        this.sheet.SheetId,
                        this.sheet.LevelId,
                        this.sheet.theSelectedAccount,
                        this.sheet.ViewByMode,
                        cellList);
                }
                catch (PlanningClientException pce) when (pce.Key == "check-box-column-error")
                {
                    // The checkbox error is reported against the row of the list's first cell, in
                    // column 0.
                    checkboxColumnMessages.Add(new DocumentMessage(pce.Message, ResultMessageType.Error, this.excelSheetName, this.sheet.GetExcelRowNumber(cellList.First().Coordinate.Row).Value, 0));
                    // Leaves this row's body early, so its response is not processed.
                    return;
                }

                CheckForCancellation();

                // Failed secured-dimension rows give row-level messages in column 0; row IDs that
                // do not map to an Excel row are dropped.
                if (response?.DacCheckFailedRows != null)
                {
                    foreach (string rowNumber in response.DacCheckFailedRows)
                    {
                        int? excelRowNumber = this.sheet.GetExcelRowNumber(rowNumber);
                        if (excelRowNumber.HasValue)
                        {
                            CellAddress address = new CellAddress(excelRowNumber.Value, 0);
                            securedDimensionMessages.TryAdd(address, new DocumentMessage(Strings.DacCheckFailedMessage, ResultMessageType.Error, this.excelSheetName, excelRowNumber.Value, 0));
                        }
                    }
                }

                if (response?.RequiredColumnsBlankCheckFailedColumnIds != null)
                {
                    foreach (string columnAndRowIds in response.RequiredColumnsBlankCheckFailedColumnIds)
                    {
                        // For example, an entry "r12:dim5" gives row ID "r12" and column ID
                        // "dim5"; entries whose row or column does not map to the sheet are
                        // dropped.
                        string[] split = columnAndRowIds.Split(':'); // [0] is the row ID and [1] is the column ID
                        int? excelRowNumber = this.sheet.GetExcelRowNumber(split[0]);
                        int excelColIndex = this.sheet.GetExcelColumnIndex(split[1]);
                        if (excelRowNumber.HasValue && excelColIndex != BaseSheet.InvalidColumnIndex)
                        {
                            CellAddress address = new CellAddress(excelRowNumber.Value, excelColIndex);
                            requiredDimensionMessages.TryAdd(address, new DocumentMessage(Strings.RequiredColumnErrorMessage, ResultMessageType.Error, this.excelSheetName, excelRowNumber.Value, excelColIndex));
                        }
                    }
                }

                CheckForCancellation();

                void CheckForCancellation()
                {
                    if (parallelOptions.CancellationToken.IsCancellationRequested)
                    {
                        // Stop ends the loop early, so the result is not completed and the method
                        // returns null.
                        loopState.Stop();
                    }
                }
            });

            // Returns null when the loop did not complete. Otherwise it returns secured-dimension
            // messages first, then required-column messages, then checkbox messages; order within
            // each group is not fixed.
            return result.IsCompleted ? securedDimensionMessages.Values.Concat(requiredDimensionMessages.Values).Concat(checkboxColumnMessages) : null;
        }
    }
}
