namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.Services.Common;
    using ElvaVio.Reporting.Common;
    using ElvaVio.Reporting.DataAdapter;
    using ElvaVio.Common;
    using SheetScope = ElvaVio.OfficeConnect.Reporting.DocumentModel.SheetScope;

    /// <summary>
    /// Retrieves report results.
    /// </summary>
    public class ReportResultService : IReportResultService
    {
        /// <summary>
        /// The data provider used to access data.
        /// </summary>
        private readonly IInstanceDataAccess dataProvider;

        /// <summary>
        /// The document to refresh.
        /// </summary>
        private readonly Document document;

        /// <summary>
        /// The book name.
        /// </summary>
        private readonly string bookName;

        /// <summary>
        /// The service used to resolve labels.
        /// </summary>
        private readonly ILabelRefreshService labelRefreshService;

        /// <summary>
        /// The telemetry tracker to use when reporting events.
        /// </summary>
        private readonly ITelemetryTracker telemetryTracker;

        /// <summary>
        /// The options for processing the report.
        /// </summary>
        private readonly ReportProcessingOptions processingOptions;

        /// <summary>
        /// The event correlation ID.
        /// </summary>
        private readonly Guid eventCorrelationId;

        /// <summary>
        /// The LocationManagerAsync
        /// </summary>
        private readonly ILocationManagerAsync locationManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportResultService" /> class.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="dataProvider">The data provider used to access data.</param>
        /// <param name="document">The document to update.</param>
        /// <param name="locationManager">The LocationManagerAsync</param>
        /// <param name="labelRefreshService">The service used to resolve labels</param>
        /// <param name="eventCorrelationId">The event correlation ID.</param>
        /// <param name="telemetryTracker">The telemetry tracker to use when reporting events.</param>
        /// <param name="processingOptions">The options for processing the report.</param>
        public ReportResultService(string bookName, IInstanceDataAccess dataProvider, Document document, ILocationManagerAsync locationManager,
            ILabelRefreshService labelRefreshService, Guid eventCorrelationId, ITelemetryTracker telemetryTracker, ReportProcessingOptions processingOptions)
        {
            this.dataProvider = Throw.IfNull(dataProvider, "dataProvider");
            this.document = Throw.IfNull(document, "document");
            this.bookName = Throw.IfNullOrEmpty(bookName, "bookName");
            this.labelRefreshService = Throw.IfNull(labelRefreshService, "labelRefreshService");
            // The telemetry tracker is the only dependency that is not checked and may be null.
            this.telemetryTracker = telemetryTracker;
            this.locationManager = Throw.IfNull(locationManager, "locationManager");
            this.eventCorrelationId = eventCorrelationId;
            this.processingOptions = Throw.IfNull(processingOptions, "processingOptions");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportResultService" /> class.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="dataProvider">The data provider used to access data.</param>
        /// <param name="document">The document to update.</param>
        /// <param name="locationManager">The LocationManagerAsync</param>
        /// <param name="labelRefreshService">The service used to resolve labels</param>
        /// <param name="eventCorrelationId">The event correlation ID.</param>
        /// <param name="telemetryTracker">The telemetry tracker to use when reporting events.</param>
        public ReportResultService(string bookName, IInstanceDataAccess dataProvider, Document document, ILocationManagerAsync locationManager,
            ILabelRefreshService labelRefreshService, Guid eventCorrelationId, ITelemetryTracker telemetryTracker)
            : this(bookName, dataProvider, document, locationManager, labelRefreshService, eventCorrelationId, telemetryTracker, ReportProcessingOptions.Default)
        {
        }

        /// <summary>
        /// Gets the results asynchronously.
        /// </summary>
        /// <param name="reportScope">The report scope.</param>
        /// <param name="progressReporter">An <see cref="IProgress{T}"/> instance that report messages can be sent through. Can be null.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A <see cref="Task" /> that returns a collection of updates.
        /// </returns>
        public IAsyncEnumerable<IReportResult> GetReportResults(ReportScope reportScope, IProgress<ProgressStatus> progressReporter, CancellationToken cancellationToken)
        {
            return this.GetReportResults(reportScope, progressReporter, locationCaches: null, reportStructureUpdater: null, cancellationToken);
        }

        /// <summary>
        /// Gets the report results asynchronously.
        /// </summary>
        /// <param name="reportScope">The scope of the report to retrieve results for.</param>
        /// <param name="progressReporter">An <see cref="IProgress{T}"/> instance that report messages can be sent through. Can be null.</param>
        /// <param name="locationCaches">A collection of location caches.</param>
        /// <param name="reportStructureUpdater">A report structure updater.</param>
        /// <param name="cancellationToken">A token to cancel the operation.</param>
        /// <returns>A collection of report results.</returns>
        public async IAsyncEnumerable<IReportResult> GetReportResults(
            ReportScope reportScope,
            IProgress<ProgressStatus> progressReporter,
            LocationCacheCollection locationCaches,
            IReportStructureUpdater reportStructureUpdater,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            Throw.IfNull(reportScope, nameof(reportScope));

            // Cancellation before the start ends the sequence with no results, not even a document
            // result.
            if (cancellationToken.IsCancellationRequested)
            {
                yield break;
            }

            // Report element values are fetched once for the whole refresh and shared by every
            // sheet.
            var reportElementResult = await this.dataProvider.GetElementsAsync(GetElementsOption.ReportElementValues, cancellationToken).ConfigureAwait(false);

            var reportResults = this.GetReportResultInternal(
                reportScope,
                reportElementResult,
                locationCaches,
                progressReporter,
                reportStructureUpdater,
                cancellationToken);

            await foreach (var reportResult in reportResults)
            {
                yield return reportResult;
            }
        }

        /// <summary>
        /// Updates the progress reporter.
        /// </summary>
        /// <param name="progressReporter">The progress reporter callback to update.</param>
        /// <param name="sheetScope">The scope of the sheet that a message is being reported for.</param>
        /// <param name="message">The message to report.</param>
        private static void UpdateProgress(IProgress<ProgressStatus> progressReporter, SheetScope sheetScope, string message)
        {
            progressReporter?.Report(new SheetProgressStatus(sheetScope.SheetId, message));
        }

        /// <summary>
        /// Runs the algorithm to update the report results.
        /// </summary>
        /// <remarks>
        /// Multiple reports may be refreshed together. Some report elements, including date functions and accounting companies, may be
        /// part of multiple reports that refreshed at the same time. All of those reports link to a global object for those elements; for example there is one CurrentDate element.
        /// To avoid overwriting the CurrentDate element for one report, we move the element out of the ReportContext call
        /// and instead apply it to individual criteria resolution.
        /// Note this structure must be preserved for the UpdateAll case, it will not be sufficient to implement this only for report specific refreshes.
        /// </remarks>
        /// <param name="reportScope">The report scope.</param>
        /// <param name="reportElements">The report elements.</param>
        /// <param name="locationCaches">A collection of location caches.</param>
        /// <param name="progressReporter">An <see cref="IProgress{T}"/> instance that report messages can be sent through. Can be null.</param>
        /// <param name="reportStructureUpdater">An updater for calculated report elements.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A <see cref="Task" /> that returns a collection of updates.
        /// </returns>
        private async IAsyncEnumerable<IReportResult> GetReportResultInternal(
            ReportScope reportScope,
            ReportElementResult reportElements,
            LocationCacheCollection locationCaches,
            IProgress<ProgressStatus> progressReporter,
            IReportStructureUpdater reportStructureUpdater,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            Throw.IfNull(reportScope, nameof(reportScope));

            if (cancellationToken.IsCancellationRequested)
            {
                yield break;
            }

            var documentDefinition = this.document.GetDefinition<ReportDocumentDefinition>();

            var productFeatures = await this.dataProvider.GetInstanceProductFeaturesAsync().ConfigureAwait(false);
            var isEPMX25 = productFeatures.HasFlag(InstanceProductFeatures.CalendarDimension);

            ICalendarProvider calendarProvider = await this.dataProvider.GetCalendarProviderAsync().ConfigureAwait(false);

            var elementHelper = await this.dataProvider.CreateElementHelperAsync(isEPMX25).ConfigureAwait(false);
            var reportProcessor = new ReportValuesProcessor(
                this.dataProvider,
                this.document,
                reportScope,
                calendarProvider,
                elementHelper,
                this.bookName,
                this.eventCorrelationId,
                this.telemetryTracker,
                this.processingOptions);

            // Sheets in the scope that are not found in the document are left out of the log.
            this.LogBookAndSheetInfo(reportScope.SheetScopes.Select(s => this.document.GetSheet(s.SheetId)).Where(s => s != null));

            var elementResultProvider = new ReportElementResultProvider(reportElements);
            var structureUpdateProcessor = new StructureUpdateProcessor(reportStructureUpdater, calendarProvider, elementResultProvider, this.dataProvider.DataInstance, reportScope.SheetScopes, documentDefinition.ReportDate, cancellationToken);
            var successfulSheets = 0;

            var sheetResultMapper = new ReportValueSheetMapper(this.document, this.bookName, this.eventCorrelationId, this.dataProvider.DataInstance, elementResultProvider);
            var defaultReportContext = new ReportContext(this.dataProvider.DataInstance, elementResultProvider, elementResultProvider.Defaults?.Select(d => d.Id) ?? Enumerable.Empty<ReportElementIdentity>(), elementResultProvider.HierarchyResult);
            // Instances without the calendar dimension feature get the nested accounting company
            // option on the shared default context, which every sheet context copies.
            if (!isEPMX25)
            {
                defaultReportContext.CriteriaProviderOptions = CriteriaProviderOptions.AssumeNestedAccountingCompanyTerritoryList;
            }
            // SingleOrDefault throws if more than one setting matches the current adapter; with no
            // match, level currency handling is disabled in the criteria helper.
            var reportAdapter = documentDefinition.ReportSettings.SingleOrDefault(s => s.AdapterId == defaultReportContext.DataInstance.DataAdapterId)?.ReportSettings;
            var calendarElementResolver = new CalendarElementResolver(calendarProvider, calendarProvider);
            var criteriaHelper = new CriteriaHelper(defaultReportContext, calendarElementResolver, reportAdapter != null && !reportAdapter.UseLevelCurrency);
            var reportDefaultsProvider = new ReportDefaultsProvider(criteriaHelper, documentDefinition, defaultReportContext);

            DocumentResult documentResult = new DocumentResult();
            // Messages from document-level processing are kept on the document result and are
            // reported whether or not the refresh succeeds.
            documentResult.AddMessages(await reportProcessor.ProcessDocument().ConfigureAwait(false));

            var operationToken = new DataAdapterOperationToken();

            async Task<CellValueSheetResult> ProcessSheetAsync(SheetScope sheetScope)
            {
                // Yields so that each sheet's body runs after the caller has built the whole task
                // list, instead of running synchronously inside the Select; without it the first
                // sheets would start processing one after another before the later tasks exist.
                await Task.Yield();

                // Each sheet gets its own copy of the default context, so the scope, hierarchy
                // scope and option flags applied below never leak into sibling sheets that run
                // concurrently.
                var sheetReportContext = new ReportContext(defaultReportContext);
                var criteriaProvider = new CriteriaProvider(this.bookName, documentDefinition, this.locationManager, sheetReportContext, criteriaHelper, reportDefaultsProvider);

                try
                {
                    var stopwatch = Stopwatch.StartNew();

                    // Retrieve sheet data
                    UpdateProgress(progressReporter, sheetScope, Strings.RefreshRetrievingDataText);
                    UpdateContextAndCaches(sheetScope, sheetReportContext, criteriaProvider, locationCaches);

                    var sheetHierarchyScope = reportStructureUpdater?.GetRefreshHierarchyScope(sheetScope);
                    sheetReportContext.ApplyHierarchyScope(sheetHierarchyScope);

                    var resultProcessor = await reportProcessor.ProcessSheetAsync(sheetScope, criteriaProvider, operationToken, cancellationToken).ConfigureAwait(false);

                    // Ignore failures until after we update the expansions
                    if (resultProcessor == null ||
                        cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    if (resultProcessor.Success)
                    {
                        // Interlocked because several sheet tasks can finish processing at the
                        // same time.
                        Interlocked.Increment(ref successfulSheets);
                    }

                    var dataRetrievalTime = stopwatch.ElapsedMilliseconds;

                    // Update expansions if this sheet is being refreshed
                    IReportStructureUpdateResult reportUpdateResult = null;
                    long expansionsUpdateTime = 0;
                    if (reportStructureUpdater != null && this.processingOptions.UpdateExpansions)
                    {
                        // Expansions are only updated when an updater was supplied and the
                        // processing options allow it; otherwise reportUpdateResult stays null and
                        // the expansion time is recorded as zero.
                        reportUpdateResult = await structureUpdateProcessor.ProcessSheet(sheetScope, resultProcessor.ReportSheetResult, sheetHierarchyScope).ConfigureAwait(false);
                    }

                    // If we have an update result, gets its timing
                    // and if it adjusts the report scope, update the criteria provider cache for any changed sheets
                    if (reportUpdateResult != null)
                    {
                        expansionsUpdateTime = reportUpdateResult.GetStructureUpdateProcessTimes(sheetScope.SheetId);

                        // The structure update may have changed this sheet's scope and location
                        // caches, so the context and caching are refreshed before mapping. If the
                        // sheet is not in the updated scope, the helper does nothing.
                        UpdateContextAndCaches(reportUpdateResult.ReportScope.SheetScopes.FirstOrDefault(s => s.SheetId == sheetScope.SheetId), sheetReportContext, criteriaProvider, reportUpdateResult.LocationCacheCollection);
                    }

                    // Map the results
                    stopwatch.Restart();
                    UpdateProgress(progressReporter, sheetScope, Strings.RefreshPreparingToUpdateExcel);

                    // Ambiguous criteria raise an exception only while mapping results; the flag
                    // is cleared before label resolution so labels are resolved without it.
                    sheetReportContext.CriteriaProviderOptions |= CriteriaProviderOptions.RaiseAmbiguousException;
                    var result = await sheetResultMapper.MapResultsAsync(resultProcessor.ReportSheetResult, reportUpdateResult, resultProcessor.Success, criteriaProvider, elementHelper, cancellationToken).ConfigureAwait(false);
                    stopwatch.Stop();
                    // Cancellation that happens during mapping surfaces as an exception here
                    // instead of a partial result.
                    cancellationToken.ThrowIfCancellationRequested();

                    if (result == null)
                    {
                        return null;
                    }

                    result.AddRefreshStep("dataRetrieval", dataRetrievalTime);
                    result.AddRefreshStep("expansionsUpdate", expansionsUpdateTime);
                    result.AddRefreshStep("mapping", stopwatch.ElapsedMilliseconds);
                    result.AddRefreshDetail("requestCount", resultProcessor.RequestCount);

                    // Failed results are returned without label resolution.
                    if (!result.Succeeded)
                    {
                        return result;
                    }

                    // Assigning None also drops any flags copied from the default context, such as
                    // the nested accounting company option, for label resolution.
                    sheetReportContext.CriteriaProviderOptions = CriteriaProviderOptions.None;
                    return await this.ResolveLabels(result, sheetScope, criteriaProvider).ConfigureAwait(false);
                }
                catch (DataAdapterException exception)
                {
                    Logger.LogException(exception);
                    return null;
                }
                finally
                {
                    // Runs on every exit path, including early return and exceptions, so per-sheet
                    // caches never outlive the sheet's processing.
                    locationCaches?.RemoveCache(sheetScope.SheetId);
                    criteriaProvider.ClearCache(sheetScope.SheetId);
                }
            }

            // ToList starts every sheet at once; the sheets then run concurrently and share
            // reportProcessor, operationToken, criteriaHelper and the successfulSheets counter.
            var sheetResultsTasks = reportScope.SheetScopes.Select(ProcessSheetAsync).ToList();
            var hasData = false;
            CellValueSheetResult cellValueSheetResult = null;

            while (!cancellationToken.IsCancellationRequested && sheetResultsTasks.Count > 0)
            {
                // Results are yielded in completion order, not in sheet order, so consumers must
                // key on the sheet id rather than position.
                var nextSheetResultsTask = await Task.WhenAny(sheetResultsTasks).ConfigureAwait(false);
                sheetResultsTasks.Remove(nextSheetResultsTask);
                // A sheet that failed to process or was cancelled completes with null, and that
                // null is still yielded to the caller; consumers must tolerate null entries.
                cellValueSheetResult = await nextSheetResultsTask.ConfigureAwait(false);
                yield return cellValueSheetResult;

                hasData |= cellValueSheetResult?.HasData ?? false;
                // The overall result is reported as successful as soon as at least one sheet
                // succeeded and any sheet has returned data; after that it is not yielded again at
                // the end. For example, with three sheets where the second finished returns data,
                // the document result is yielded right after that second sheet result.
                if (!documentResult.Succeeded && successfulSheets > 0 && hasData)
                {
                    documentResult.Succeeded = true;
                    documentResult.SetResultTime();
                    yield return documentResult;
                }

                cellValueSheetResult = null;
            }

            // Reached when no sheet both succeeded and returned data, including when the loop
            // stopped early on cancellation, so callers always receive a final document result.
            if (!documentResult.Succeeded)
            {
                // Successful sheets that returned no data still count as a successful refresh,
                // with a trace message recording that nothing came back.
                if (successfulSheets > 0 && !hasData)
                {
                    documentResult.Succeeded = true;
                    documentResult.AddMessages(new[] { new ReportMessage(Strings.DataRefreshNoDataReturned, ResultMessageType.Trace) });
                }

                documentResult.SetResultTime();
                yield return documentResult;
            }
        }

        /// <summary>
        /// Updates the context and caches for a sheet.
        /// </summary>
        /// <param name="scope">The sheet scope details.</param>
        /// <param name="reportContext">The report context that is updated from the provided scope.</param>
        /// <param name="criteriaProvider">The CriteriaProvider used for sheet processing</param>
        /// <param name="cacheCollection">The location caches</param>
        private static void UpdateContextAndCaches(SheetScope scope, ReportContext reportContext, CriteriaProvider criteriaProvider, LocationCacheCollection cacheCollection)
        {
            // A null scope leaves both the context and the caching unchanged.
            if (scope == null)
            {
                return;
            }

            reportContext.UpdateFromScope(scope);

            // Caching is only turned on when a cache collection is supplied; a supplied collection
            // without an entry for this sheet still enables caching without a preloaded cache.
            if (cacheCollection != null)
            {
                var locationCache = cacheCollection.GetCache(scope.SheetId);
                if (locationCache != null)
                {
                    criteriaProvider.EnableCaching(scope.SheetId, locationCache);
                }
                else
                {
                    criteriaProvider.EnableCaching(scope.SheetId);
                }
            }
        }

        /// <summary>
        /// Resolves labels for a processed sheet result.
        /// </summary>
        /// <param name="sheetResult">The sheet result to update.</param>
        /// <param name="scope">The sheet scope details.</param>
        /// <param name="criteriaProvider">The CriteriaProvider used for sheet processing</param>
        /// <returns>A task that returns a sheet result after all labels have been resolved.</returns>
        private async Task<CellValueSheetResult> ResolveLabels(CellValueSheetResult sheetResult, SheetScope scope, ICriteriaProvider criteriaProvider)
        {
            var sheet = await this.document.GetSheetAsync(scope.SheetId).ConfigureAwait(false);

            // A sheet that is no longer in the document is returned without labels.
            if (sheet == null)
            {
                return sheetResult;
            }

            TimingEventSource.Log.LabelRefreshStarted(sheet.Name, this.bookName, this.eventCorrelationId);
            var labels = await this.labelRefreshService.ResolveLabelDefinitionsAsync(sheet, criteriaProvider, scope.Rows, scope.Columns, sheetResult.ResultTime).ConfigureAwait(false);

            // Labels never overwrite a cell that already has a value result.
            foreach (var label in labels.Where(l => !sheetResult.ContainsCellResultAtCellAddress(l.CellAddress)))
            {
                sheetResult.AddCellResult(label);
            }

            TimingEventSource.Log.LabelRefreshCompleted(sheet.Name, this.bookName, this.eventCorrelationId);
            return sheetResult;
        }

        /// <summary>
        /// Log the book and sheet info at the start of processing.
        /// </summary>
        /// <param name="sheets">The sheets being processed.</param>
        private void LogBookAndSheetInfo(IEnumerable<Sheet> sheets)
        {
            var logBuilder = new StringBuilder();
            logBuilder
                .AppendFormat(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "Getting values for sheets from: {0} ({1})",
                    this.bookName,
                    this.document.Id.ToString("N"))
                .AppendLine()
                .AppendLine("CorrelationId: " + this.eventCorrelationId.ToString("N"));
            foreach (var sheet in sheets)
            {
                logBuilder.AppendLine();
                logBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0} ({1})", sheet.Name, sheet.Id.ToString("N"));
            }

            Logger.WriteInformation(logBuilder.ToString());
        }
    }
}
