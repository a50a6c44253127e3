using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class ReportResultService : IReportResultService
    {
        private readonly DataSession session;
        private readonly ElvaVio.OfficeConnect.DocumentModel.Document document;
        private readonly string bookName;
        private readonly ILabelRefreshService labelRefreshService;
        private readonly IReportElementResultProvider elementResultProvider;
        private readonly Guid eventCorrelationId;
        private readonly ILocationManager locationManager;

        /// <summary>
        /// Creates an instance of the <see cref="ReportResultService"/> class.
        /// </summary>
        public ReportResultService(string bookName, DataSession session, ElvaVio.OfficeConnect.DocumentModel.Document document, ILocationManager locationManager, ILabelRefreshService labelRefreshService, Guid eventCorrelationId)
        {
            // Validate arguments
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.bookName = !string.IsNullOrEmpty(bookName) ? bookName : throw new ArgumentException(Strings.ParameterNullOrEmptyMessage, nameof(bookName));
            this.labelRefreshService = labelRefreshService ?? throw new ArgumentNullException(nameof(labelRefreshService));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.eventCorrelationId = eventCorrelationId;

            // Instantiate helper class
            this.elementResultProvider = new ReportElementResultProvider(this.session);
        }

        /// <summary>
        /// Asynchronously gets the report results from the specified report scope.
        /// </summary>
        /// <param name="reportScope">Scope of the data refresh.</param>
        /// <param name="progressReporter">Interface for reporting progress of the asynchronous operation of retrieving the results.</param>
        /// <param name="cancellationToken">Token used to communicate request for cancellation of asynchronous operation.</param>
        /// <returns>Returns a task of a list of refresh results. </returns>
        public async Task<IEnumerable<IReportResult>> GetReportResults(ReportScope reportScope, IProgress<ElvaVio.Common.ProgressStatus> progressReporter, CancellationToken cancellationToken)
        {
            return await this.GetReportResults(reportScope, progressReporter, null, null, cancellationToken);
        }

        /// <summary>
        /// Asynchronously gets the report results from the specified report scope.
        /// </summary>
        /// <param name="reportScope">Scope of the data refresh.</param>
        /// <param name="progressReporter">Interface for reporting progress of the asynchronous operation of retrieving the results.</param>
        /// <param name="locationCaches">Collection of structure caches.</param>
        /// <param name="reportStructureUpdater">Component used to update the reporting structure (hierarchy expansion, ad-hoc calendars, etc.)</param>
        /// <param name="cancellationToken">Token used to communicate request for cancellation of asynchronous operation.</param>
        /// <returns>Returns a task of a list of refresh results. </returns>
        public async Task<IEnumerable<IReportResult>> GetReportResults(
            ReportScope reportScope,
            IProgress<ElvaVio.Common.ProgressStatus> progressReporter,
            LocationCacheCollection locationCaches,
            IReportStructureUpdater reportStructureUpdater,
            CancellationToken cancellationToken)
        {
            ReportElementResult reportElements = await this.session.GetElementsAsync(GetElementsOption.Locations, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);

            return await this.GetReportResultInternal(reportScope, reportElements, locationCaches, progressReporter, reportStructureUpdater, cancellationToken);
        }

        /// <summary>
        /// Asynchronously gets the report results from the specified report scope.
        /// </summary>
        /// <param name="reportScope">Scope of the data refresh.</param>
        /// <param name="progressReporter">Interface for reporting progress of the asynchronous operation of retrieving the results.</param>
        /// <param name="locationCaches">Collection of structure caches.</param>
        /// <param name="reportStructureUpdater">Component used to update the reporting structure (hierarchy expansion, ad-hoc calendars, etc.)</param>
        /// <param name="cancellationToken">Token used to communicate request for cancellation of asynchronous operation.</param>
        /// <returns>Returns a task of a list of refresh results. </returns>
        public IEnumerable<Task<IReportResult>> GetReportResultTasks(
            ReportScope reportScope,
            IProgress<ElvaVio.Common.ProgressStatus> progressReporter,
            LocationCacheCollection locationCaches,
            IReportStructureUpdater reportStructureUpdater,
            CancellationToken cancellationToken)
        {
            return this.GetReportResultInternalTasks(reportScope, this.session.GetElements(), locationCaches, progressReporter, reportStructureUpdater, cancellationToken);
        }

        private static void UpdateProgress(IProgress<ElvaVio.Common.ProgressStatus> progressReporter, SheetScope sheetScope, string message)
        {
            progressReporter?.Report(new SheetProgressStatus(sheetScope.SheetId, message));
        }

        private async Task<IEnumerable<IReportResult>> GetReportResultInternal(
            ReportScope reportScope,
            ReportElementResult reportElements,
            LocationCacheCollection locationCaches,
            IProgress<ElvaVio.Common.ProgressStatus> progressReporter,
            IReportStructureUpdater reportStructureUpdater,
            CancellationToken cancellationToken)
        {
            return await Task.WhenAll(GetReportResultInternalTasks(reportScope, reportElements, locationCaches, progressReporter, reportStructureUpdater, cancellationToken));
        }

        private IEnumerable<Task<IReportResult>> GetReportResultInternalTasks(
            ReportScope reportScope,
            ReportElementResult reportElements,
            LocationCacheCollection locationCaches,
            IProgress<ElvaVio.Common.ProgressStatus> progressReporter,
            IReportStructureUpdater reportStructureUpdater,
            CancellationToken cancellationToken)
        {
            ElvaVio.Common.Throw.IfNull(reportScope, nameof(reportScope));

            // A token already cancelled yields no tasks at all, not even the document task.
            if (cancellationToken.IsCancellationRequested)
            {
                return Enumerable.Empty<Task<IReportResult>>();
            }

            ReportDocumentDefinition documentDefinition = this.document.GetDefinition<ReportDocumentDefinition>();
            ReportElementHelper elementHelper = new ReportElementHelper(reportElements, this.session.DataInstance, this.session.CalendarManager);

            ReportProcessor reportProcessor = new ReportProcessor(
                this.session,
                this.document,
                reportScope,
                this.session.CalendarManager,
                elementHelper,
                this.bookName,
                this.eventCorrelationId);

            // Log the spreadsheet name and sheet IDS for debugging and usage purposes
            this.LogBookAndSheetInfo(reportScope.SheetScopes.Select(s => this.document.GetSheet(s.SheetId)).Where(s => s != null));

            // **************************
            // Status Counts
            // **************************
            StructureUpdateProcessor structureUpdateProcessor = new StructureUpdateProcessor(
                reportStructureUpdater,
                this.session.CalendarManager,
                this.elementResultProvider,
                this.session.DataInstance,
                reportScope.SheetScopes,
                documentDefinition.ReportDate,
                cancellationToken);

            // Shared across all sheet tasks; only changed through Interlocked.Increment.
            int successfulSheets = 0;

            // Store all of the tasks in a list immediately so that they start running
            List<Task<IReportResult>> tasks = new List<Task<IReportResult>>(
                reportScope
                    .SheetScopes
                    .Select(sheetScope => Task.Factory.StartNew(() => TaskForSheetResult(sheetScope), cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default))
                    .Select(t => t.Unwrap()));

            // Make a new list for per-thread immediate execution
            List<Task<IReportResult>> taskCopies = new List<Task<IReportResult>>(tasks);

            // The returned sequence is every per-sheet task followed by one document task; callers
            // awaiting all of them get the sheet results first and the document result last.
            return taskCopies.Append(
                Task.Run(async () =>
                {
                    DocumentResult documentResult = new DocumentResult();
                    documentResult.AddMessages(reportProcessor.ProcessDocument());

                    TaskCompletionSource<IReportResult> completionSource = new TaskCompletionSource<IReportResult>();
                    cancellationToken.Register(() => completionSource.TrySetCanceled());

                    // Waits on sheets in completion order; the loop ends once any sheet has
                    // succeeded, on the first faulted sheet, on cancellation, or when every sheet
                    // has finished without success, in which case Succeeded stays false.
                    while (!cancellationToken.IsCancellationRequested && tasks.Count > 0)
                    {
                        // The cancellation source is raced alongside the sheet tasks so a cancel
                        // ends the wait at once instead of waiting for a running sheet to finish.
                        Task<IReportResult> completedTask = await Task.WhenAny(tasks.Append(completionSource.Task));

                        // Reaching here means the cancellation source won the race; no sheet is
                        // removed and the document result is still returned, unmarked as
                        // succeeded.
                        if (completedTask.Id == completionSource.Task.Id)
                        {
                            break;
                        }

                        // Removing the finished task keeps WhenAny from returning it again on the
                        // next pass.
                        tasks.Remove(completedTask);

                        // If a task is faulted we will just break out of everything and throw the exception; no need for extra overhead
                        if (completedTask.IsFaulted)
                        {
                            // The fault is not rethrown here; it surfaces to whoever awaits that
                            // sheet task in the returned sequence.
                            break;
                        }
                        else
                        {
                            // The task has already completed, so this await does not block; it
                            // rethrows if the task was cancelled.
                            await completedTask;

                            // At least one successful sheet indicates a valid(ish) document
                            if (successfulSheets > 0)
                            {
                                documentResult.Succeeded = true;
                                break;
                            }
                        }
                    }

                    documentResult.SetResultTime();
                    return (IReportResult)documentResult;
                }));

            // Runs one sheet end to end: data retrieval, structure update, mapping, then label
            // resolution. Returns null when processing yields nothing, is cancelled, or throws
            // DataAdapterException.
            async Task<IReportResult> TaskForSheetResult(SheetScope sheetScope)
            {
                ReportContext context = new ReportContext(this.session.DataInstance, this.elementResultProvider)
                {
                    CriteriaProviderOptions = CriteriaProviderOptions.CacheAddressesForXlEvaluation,
                };

                CriteriaProvider criteriaProvider = new CriteriaProvider(this.bookName, documentDefinition, this.locationManager, this.session, context);

                try
                {
                    Stopwatch stopwatch = Stopwatch.StartNew();

                    // **************************
                    // Data Retrieval
                    // **************************
                    UpdateProgress(progressReporter, sheetScope, Strings.RefreshRetrievingDataText);
                    UpdateContextAndCaches(sheetScope, context, criteriaProvider, locationCaches);

                    // hierarchyScope is null when no updater was passed and is forwarded to
                    // ApplyHierarchyScope as is.
                    var hierarchyScope = reportStructureUpdater?.GetRefreshHierarchyScope(sheetScope);
                    context.ApplyHierarchyScope(hierarchyScope);

                    SheetProcessingResult reportSheetResult = reportProcessor.ProcessSheet(sheetScope, criteriaProvider, cancellationToken);

                    if (reportSheetResult == null || cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    if (reportSheetResult.Success)
                    {
                        Interlocked.Increment(ref successfulSheets);
                    }

                    long dataRequestTime = stopwatch.ElapsedMilliseconds;

                    // **************************
                    // Expansion Update
                    // **************************
                    IReportStructureUpdateResult structureUpdateResult = null;
                    long expansionTime = 0;
                    if (reportStructureUpdater != null)
                    {
                        structureUpdateResult = await structureUpdateProcessor.ProcessSheet(sheetScope, reportSheetResult.ReportSheetResult, hierarchyScope);
                    }

                    if (structureUpdateResult != null)
                    {
                        // The structure update can change dates and hierarchies, so the context
                        // and caches are rebuilt from the updated scope of this same sheet; if the
                        // updated scope lacks this sheet, UpdateContextAndCaches does nothing.
                        expansionTime = structureUpdateResult.GetStructureUpdateProcessTimes(sheetScope.SheetId);

                        // Need to update context with new dates and hierarchies.
                        UpdateContextAndCaches(structureUpdateResult.ReportScope.SheetScopes.FirstOrDefault(s => s.SheetId == sheetScope.SheetId),
                            context, criteriaProvider, structureUpdateResult.LocationCacheCollection);
                    }

                    // **************************
                    // Mapping
                    // **************************
                    stopwatch.Restart();
                    UpdateProgress(progressReporter, sheetScope, Strings.RefreshPreparingToUpdateExcel);

                    // Adds render address caching on top of the evaluation caching set when the
                    // context was built.
                    context.CriteriaProviderOptions |= CriteriaProviderOptions.CacheAddresesForRender;
                    SheetResult sheetRefreshResult = this.MapResults(reportSheetResult.ReportSheetResult, structureUpdateResult,
                        reportSheetResult.Success, criteriaProvider, elementHelper, cancellationToken);

                    stopwatch.Stop();
                    // Throws after mapping so a cancelled sheet surfaces as a cancelled task
                    // rather than a partial result.
                    cancellationToken.ThrowIfCancellationRequested();

                    if (sheetRefreshResult == null)
                    {
                        return null;
                    }

                    // **************************
                    // Additional Stats
                    // **************************
                    sheetRefreshResult.AddRefreshStep("dataRetrieval", dataRequestTime);
                    sheetRefreshResult.AddRefreshStep("expansionsUpdate", expansionTime);
                    sheetRefreshResult.AddRefreshStep("mapping", stopwatch.ElapsedMilliseconds);
                    sheetRefreshResult.AddRefreshDetail("requestCount", reportSheetResult.RequestCount);

                    // Failed sheets skip label resolution and are returned with their messages and
                    // timings.
                    if (!sheetRefreshResult.Succeeded)
                    {
                        return sheetRefreshResult;
                    }

                    // Address caching is switched off before labels are resolved.
                    context.CriteriaProviderOptions = CriteriaProviderOptions.None;
                    return this.ResolveLabels(sheetRefreshResult, sheetScope, criteriaProvider);
                }
                catch (DataAdapterException ex)
                {
                    ElvaVio.Common.Logger.LogException(ex);
                    return null;
                }
                finally
                {
                    // Runs on success, failure and cancellation so each sheet's cache entries are
                    // released by its own task.
                    locationCaches?.RemoveCache(sheetScope.SheetId);
                    criteriaProvider.ClearCache(sheetScope.SheetId);
                }
            }
        }

        /// <summary>
        /// Does nothing when scope is null. Caching is only enabled when a cache collection is
        /// given; a stored cache for the sheet is reused, otherwise caching starts without one.
        /// </summary>
        private static void UpdateContextAndCaches(SheetScope scope, ReportContext reportContext, CriteriaProvider criteriaProvider, LocationCacheCollection cacheCollection)
        {
            if (scope == null)
            {
                return;
            }

            reportContext.UpdateFromScope(scope);

            if (cacheCollection != null)
            {
                ILocationCache cache = cacheCollection.GetCache(scope.SheetId);

                if (cache !=null)
                {
                    criteriaProvider.EnableCaching(scope.SheetId, cache);
                }
                else
                {
                    criteriaProvider.EnableCaching(scope.SheetId);
                }
            }
        }

        /// <summary>
        /// Returns null when nothing was added: cancelled early, or the sheet is missing and
        /// produced no messages. A SheetResult is created lazily by GetResult the first time a
        /// message or cell is added.
        /// </summary>
        private SheetResult MapResults(IReportSheetResult reportSheetResult, IReportStructureUpdateResult updateResult, bool sheetResultSucceeded,
            CriteriaProvider criteriaProvider, ReportElementHelper elementHelper, CancellationToken cancellationToken)
        {
            ParallelOptions parallelOptions = new ParallelOptions()
            {
                CancellationToken = cancellationToken,
                MaxDegreeOfParallelism = AppThreading.GeneralMaxThreadCount
            };

            SheetResult sheetResult = null;

            try
            {
                // Grouped by sheet key so this sheet's update messages can be picked out below; a
                // missing key gives an empty group.
                ILookup<Guid, ReportMessage> updateMessages = updateResult?.ReportMessages.ToLookup(m => m.SheetKey);

                if (cancellationToken.IsCancellationRequested)
                {
                    return sheetResult;
                }

                ElvaVio.OfficeConnect.DocumentModel.Sheet sheet = this.document.GetSheet(reportSheetResult.ResultKey);

                // If a sheet is null (unlikely) we still want to pass along all error messages generated by the Refresh task.
                if (sheet != null)
                {
                    // Get sheet message lookup (anything tagged as a cell message will be added later on as appropriate to not confuse users)
                    IEnumerable<ReportMessage> sheetMessages = reportSheetResult.GetMessages().Where(m => !m.IsCellMessage);

                    // If there are update results, then also include their Cell-specific messages as well.
                    if (updateMessages != null)
                    {
                        sheetMessages = sheetMessages.Concat(updateMessages[reportSheetResult.ResultKey]);
                    }

                    foreach (ReportMessage message in sheetMessages)
                    {
                        GetResult().AddMessage(message);
                    }
                }

                if (sheet == null || !criteriaProvider.HasCriteria(sheet))
                {
                    return sheetResult;
                }

                // We can stop at this point if CriteriaReport has failed for some reason. Only do this after we are sure cell criteria has been gathered.
                if (!sheetResultSucceeded && !reportSheetResult.HadNoValidRequests)
                {
                    return sheetResult;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    return sheetResult;
                }

                TimingEventSource.Log.SheetMappingStarted(sheet.Name, this.bookName, this.eventCorrelationId);

                // Structure updates can shift rows and columns; offsets are applied before values
                // are read by cell address.
                CellAddressCombinedOffsets sheetOffset = updateResult?.ReportOffsetResult?.GetSheetOffset(reportSheetResult.ResultKey);
                if (sheetOffset != null)
                {
                    reportSheetResult.ApplyOffsets(sheetOffset);
                }

                var resultProvider = reportSheetResult.GetResultDataProvider(this.session.DataInstance);

                IEnumerable<CombinedProperties> cellProperties;
                if (reportSheetResult.RestrictedTypes.Any())
                {
                    ReportCriteria sheetCriteria = criteriaProvider.GetUserDefaultCriteriaWithRestrictedElements(this.elementResultProvider, reportSheetResult.RestrictedTypes);
                    cellProperties = criteriaProvider.CombinedProperties(sheet, sheetCriteria, resultProvider);
                }
                else
                {
                    cellProperties = criteriaProvider.CombinedProperties(sheet, resultProvider);
                }

                MapCells(GetResult(), this.document, reportSheetResult, cellProperties, elementHelper, cancellationToken);

                TimingEventSource.Log.SheetMappingCompleted(sheet.Name, this.bookName, this.eventCorrelationId);

                return sheetResult;

                SheetResult GetResult()
                {
                    return sheetResult ?? (sheetResult = new SheetResult(reportSheetResult.ResultKey));
                }
            }
            catch (OperationCanceledException)
            {
                // Eat the cancelled exception here - this block gets called in a parallel foreach, which could have a number of tasks in progress when the cancel happens. Don't
                // care to grab any other results since we know the pass will be aborted
            }

            return sheetResult;
        }

        /// <summary>
        /// Runs the cells in parallel, so SheetResult.AddMessage and AddCellResult are called from
        /// several threads at once. Label cells are excluded here and filled later by
        /// ResolveLabels.
        /// </summary>
        private static void MapCells(SheetResult sheetResult, ElvaVio.OfficeConnect.DocumentModel.Document document, IReportSheetResult reportSheetResult, IEnumerable<CombinedProperties> cellProperties,
            ReportElementHelper elementHelper, CancellationToken cancellationToken)
        {
            ParallelOptions parallelOptions = new ParallelOptions()
            {
                CancellationToken = cancellationToken,
                MaxDegreeOfParallelism = AppThreading.GeneralMaxThreadCount
            };

            ReportDocumentDefinition report = document.GetDefinition<ReportDocumentDefinition>();

            try
            {
                // Iterate through all cell properties that are not labels to process the expected results and any associated Excel formulas to correct the wrong elements in the sheet.
                Parallel.ForEach(
                    cellProperties.Where(c => c.CellProperties?.Label == null),
                    parallelOptions,
                    (cell, loopState) =>
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // Break lets iterations already started finish; the loop's token also
                        // throws OperationCanceledException, which is swallowed below.
                        loopState.Break();
                    }

                    ReportElementCriteria resultCriteria = elementHelper.GetFilteredElementCriteria(cell.Properties, report.ReportDate);

                    // Skip cells that do not have anything to process, or if the identities are empty.
                    if (resultCriteria == null || !resultCriteria.ElementIdentities.Any())
                    {
                        return;
                    }

                    // Check if the cell or its row had errors - this will break out of processing for this cell
                    if (ProcessCellErrors(cell, reportSheetResult, sheetResult))
                    {
                        return;
                    }

                    ReportValue? value = reportSheetResult.GetValue(cell.CellAddress, resultCriteria);

                    // A missing value with no missing required type falls through and is written
                    // as blank or zero by GetCellResult.
                    if (value == null)
                    {
                        // Does this cell depend on user criteria?
                        string missingRequiredTypeMessage = elementHelper.GetMissingRequiredTypeMessage(reportSheetResult, resultCriteria);

                        if (!string.IsNullOrEmpty(missingRequiredTypeMessage))
                        {
                            sheetResult.AddMessage(new ReportMessage(
                                missingRequiredTypeMessage,
                                ElvaVio.Common.ResultMessageType.Locked,
                                reportSheetResult.ResultKey,
                                cell.CellAddress.Row,
                                cell.CellAddress.Column));
                            return;
                        }
                    }

                    sheetResult.AddCellResult(
                        GetCellResult(cell.CellAddress, value, report.Options.DisplayZeroForBlank, cell.Properties.Suppressions.SuppressRounding, report.Options.Rounding));
                });
            }
            catch (OperationCanceledException)
            {
                // Eat the cancelled exception here - this block gets called in a parallel foreach, which could have a number of tasks in progress when the cancel happens. Don't
                // care to grab any other results since we know the pass will be aborted
            }
        }

        /// <summary>
        /// Returns true when an error cell result was written, so the caller skips the value. Every
        /// message for the cell's row and column is copied to the sheet result either way.
        /// </summary>
        private static bool ProcessCellErrors(CombinedProperties cell, IReportSheetResult reportSheetResult, SheetResult sheetRefreshResult)
        {
            bool errorFound = false;

            // Scan through errors associated with this specific row/column
            bool foundCellError = false;
            foreach (ReportMessage message in reportSheetResult.GetMessages(cell.CellAddress.Row, cell.CellAddress.Column))
            {
                // Only clear cell. Row and column should remain populated as they would cause erased rows/headers
                if (!foundCellError && message.MessageType == ElvaVio.Common.ResultMessageType.Error)
                {
                    foundCellError = true;
                }

                sheetRefreshResult.AddMessage(message);
            }

            // Cells with their own criteria are marked only on a cell-level error; cells with row
            // overrides only on a row error; all others on either a cell-level error or HasError
            // for the address.
            if (cell.CellProperties?.HasCriteria == true)
            {
                // Need to handle cell collisions. Only apply error if cell criteria is used
                if (foundCellError)
                {
                    errorFound = true;
                    sheetRefreshResult.AddCellResult(GetErrorCellResult(cell.CellAddress));
                }
            }
            else if (cell.HasRowOverrides && !foundCellError)
            {
                // If there are row overrides and there wasn't an error on firt pass, look for row only errors
                if (reportSheetResult.HasError(cell.CellAddress.Row))
                {
                    errorFound = true;
                    sheetRefreshResult.AddCellResult(GetErrorCellResult(cell.CellAddress));
                }
            }
            else if (foundCellError || reportSheetResult.HasError(cell.CellAddress, false))
            {
                errorFound = true;
                sheetRefreshResult.AddCellResult(GetErrorCellResult(cell.CellAddress));
            }

            return errorFound;
        }

        private static CellResult GetErrorCellResult(CellAddress address)
        {
            return new CellResult(address, Strings.DataRefreshCellErrorText, isErrorText: true);
        }

        /// <summary>
        /// No value gives an empty string, or zero when DisplayZeroForBlank is set; an invalid
        /// value gives the invalid-value error text.
        /// </summary>
        private static CellResult GetCellResult(CellAddress address, ReportValue? value, bool showZeroForNoData, bool? suppressRounding, Rounding rounding)
        {
            if (value == null)
            {
                // There are no results. As applicable, make this a zero
                if (showZeroForNoData == false)
                {
                    // For passes, we need to return a cell result with an empty value.
                    return new CellResult(address, string.Empty);
                }

                return new CellResult(address, decimal.Zero);
            }

            if (!value.Value.IsValid)
            {
                return new CellResult(address, Strings.DataRefreshCellInvalidValueText, isErrorText: true);
            }

            return new CellResult(address, GetRoundedValue(value.Value.Value, suppressRounding, rounding));
        }

        private static decimal GetRoundedValue(decimal value, bool? suppressRounding, Rounding rounding)
        {
            // Rounding is the power of ten to divide by; for example a value of 1234567 with
            // rounding cast to 3 gives 1234.567. A null suppressRounding still applies rounding.
            if (suppressRounding != true && rounding != Rounding.NoRounding)
            {
                return value / Convert.ToDecimal(Math.Pow(10, (int)rounding));
            }
            return value;
        }

        private SheetResult ResolveLabels(SheetResult sheetResult, SheetScope scope, ICriteriaProvider criteriaProvider)
        {
            var sheet = this.document.GetSheet(scope.SheetId);
            if (sheet == null)
            {
                return sheetResult;
            }

            TimingEventSource.Log.LabelRefreshStarted(sheet.Name, this.bookName, this.eventCorrelationId);
            var labelResults = this.labelRefreshService.ResolveLabelDefinitions(sheet, criteriaProvider, scope.Rows, scope.Columns, sheetResult.ResultTime);
            // Label results never overwrite a cell already filled by mapping or error handling.
            foreach (var labelResult in labelResults.Where(l => !sheetResult.ContainsCellResultAtCellAddress(l.CellAddress)))
            {
                sheetResult.AddCellResult(labelResult);
            }

            TimingEventSource.Log.LabelRefreshCompleted(sheet.Name, this.bookName, this.eventCorrelationId);

            return sheetResult;
        }

        private void LogBookAndSheetInfo(IEnumerable<ElvaVio.OfficeConnect.DocumentModel.Sheet> sheets)
        {
            StringBuilder logMessage = new StringBuilder();
            // Document and correlation IDs use the "N" format, 32 hex digits without hyphens.
            logMessage.AppendFormat(CultureInfo.InvariantCulture, "Getting values for sheets from: {0} ({1})", this.bookName, this.document.Id.ToString("N"))
                .AppendLine().AppendLine($"CorrelationId: {this.eventCorrelationId.ToString("N")}");

            foreach (var sheet in sheets)
            {
                logMessage.AppendLine();
                logMessage.AppendFormat(CultureInfo.InvariantCulture, "{0} ({1})", sheet.Name, sheet.Id.ToString("N"));
            }

            ElvaVio.Common.Logger.WriteInformation(logMessage.ToString());
        }
    }
}
