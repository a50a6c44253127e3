/*
 * Runs a drill-down for the single selected cell of a reporting sheet and writes the detail table
 * that comes back into a new, non-reporting sheet. ShowDetails first checks that the cell is a
 * criteria-bearing intersection with no label, then refreshes the element list and rechecks if its
 * version changed. It then resolves the cell's filtered element identities, sends them as a custom
 * coordinate action request, and hands the table result to ProcessShowDetailResult, which streams
 * cells from GetCellValues into the new sheet. The shared state is a concurrent map from workbook
 * identity to cancellation source, filled during a run and cleared in its finally block;
 * CancelShowDetailsIfInProgress and both IsRetrievingDetails overloads read it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Operations.Properties;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using ElementResultCompletedEventArgs = ElvaVio.OfficeConnect.Reporting.Controller.ElementResultCompletedEventArgs;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Top level service that manages ShowDetail functionality
    /// </summary>
    /// <seealso cref="IShowDetailService" />
    public class ShowDetailService : IShowDetailService
    {
        private readonly ApplicationSession session;
        private readonly ISpreadsheetApplicationClient applicationClient;
        /// <summary>
        /// Offsets added to each result cell's zero-based-looking row and column, so a result cell
        /// at row 0, column 0 would land on row 3, column 1, below the metadata cell.
        /// </summary>
        private const int FirstColumnIndex = 1;
        private const int FirstRowIndex = 3;
        /// <summary>
        /// Row 1, column 1 is the metadata cell: it receives the formatted run time as a value and,
        /// once filling ends, a note listing the element names.
        /// </summary>
        private const int FirstMetaDataRowIndex = 1;
        private const int FirstMetaDataColumnIndex = 1;
        /// <summary>
        /// Cancellation is only checked while streaming cells whose target row number is a multiple
        /// of this value, e.g. rows 200, 400, 600.
        /// </summary>
        private const int BatchCellsCancellationCounter = 200;
        /// <summary>
        /// Identity placed on every CustomCoordinateActionRequest; it is fixed per service instance
        /// by the constructor.
        /// </summary>
        private readonly Identity actionId;
        private readonly IDataAccessClient dataAccessClient;

        /// <summary>Occurs when show details start</summary>
        public event EventHandler<UpdatingDataStatusChangedEventArgs> RetrievingDetailsStarted;

        /// <summary>Occurs when show details completed</summary>
        public event EventHandler<UpdatingDataStatusChangedEventArgs> RetrievingDetailsCompleted;
        /// <summary>
        /// Holds one cancellation source per workbook while a show-detail run is in progress; an
        /// entry's presence is what IsRetrievingDetails reports, and its source is what
        /// CancelShowDetailsIfInProgress cancels.
        /// </summary>
        private readonly ConcurrentDictionary<Identity, CancellationTokenSource> runningWorkbooks = new ConcurrentDictionary<Identity, CancellationTokenSource>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ShowDetailService" /> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="applicationClient">The application client.</param>
        /// <param name="dataAccessClient">The data access client.</param>
        /// <param name="actionId">Custom coordinate action id for ShowDetail</param>
        /// <exception cref="System.ArgumentNullException">session</exception>
        public ShowDetailService(
            ApplicationSession session,
            ISpreadsheetApplicationClient applicationClient,
            IDataAccessClient dataAccessClient,
            Identity actionId)
        {
            this.session = Throw.IfNull(session, nameof(session));
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
            this.actionId = Throw.IfNull(actionId, nameof(actionId));
        }

        /// <summary>
        /// Shows the details.
        /// </summary>
        /// <param name="elementInfoHelper">The element information helper.</param>
        /// <returns>The result of show details</returns>
        public async Task<RuleResult> ShowDetails(IElementInfoHelper elementInfoHelper)
        {
	        // The matching EventCompleted call sits after the finally block, so it is reached only
	        // when the try block finishes without returning early or throwing.
	        TimingEventSource.Log.EventStarted(EventType.ShowDetail, string.Empty);

            var showDetailsResult = new RuleResult();
            // This one source is shared by the progress dialog, the running-workbooks map and the
            // element-load handler below, so cancelling from any of them stops the same run; it is
            // disposed when the method exits.
            using (var cancellationTokenSource = new CancellationTokenSource())
            {
                var showDetailsData = this.GetShowDetailsData();
                var workbookClient = showDetailsData.WorkbookClient;
                var worksheetClient = showDetailsData.WorksheetClient;
                var locations = showDetailsData.Locations;
                var dataSession = showDetailsData.DataSession;

                // GetShowDetailsData returns all nulls when there is no active workbook; returning
                // here, before the try, keeps the finally block from dereferencing a null workbook
                // client.
                if (workbookClient == null)
                {
                    return new RuleResult { IsValid = false, ErrorMessage = Strings.ShowDetailValidationMessage };
                }

                IProgressClient progressClient = null;
                try
                {
                    // First check, made against whatever element data the session already holds;
                    // it may be repeated after the refresh below.
                    var information = this.CanShowDetailsInternal(workbookClient, worksheetClient, locations, dataSession);
                    if (!information.CanShowDetails)
                    {
                        return GetFailedResult();
                    }

                    // Handing the cancellation source to the progress client lets the user's
                    // cancel in the progress UI cancel this run.
                    progressClient = applicationClient.GetProgressClient(
                        false,
                        Strings.ShowDetailsStatusTitle,
                        cancellationTokenSource);

                    this.RetrievingDetailsStarted?.Invoke(this, new UpdatingDataStatusChangedEventArgs(workbookClient.Identity));

                    // If an entry for this workbook already exists, GetOrAdd leaves it in place
                    // rather than replacing it.
                    this.runningWorkbooks.GetOrAdd(workbookClient.Identity, cancellationTokenSource);

                    progressClient.Report(new ProgressStatus(Strings.RefreshUpdatingElementStep));
                    await progressClient.WaitForReady().ConfigureAwait(false);

                    // Waits for any element load already running on this data session before this
                    // method reads cached elements or starts its own refresh.
                    await LoadElementsHelper.WaitForGetElementsIfRunning(dataSession, cancellationTokenSource.Token)
                        .ConfigureAwait(false);

                    // Wait on a task that gets the elements on a background thread.
                    var cancellationTaskSource = new TaskCompletionSource<bool>();

                    // When the token is cancelled this completes the task with false, so the
                    // WhenAny below can return without waiting for the refresh to finish.
                    cancellationTokenSource.Token.Register(() => { cancellationTaskSource.SetResult(false); });

                    EventHandler<ElementResultCompletedEventArgs> elementResultCompletedHandler = null;
                    // Only a definitive result matters here: a definitive failure carrying an
                    // exception cancels the whole run and shows an error, and any definitive
                    // result unsubscribes the handler, so it reacts at most once; the variable is
                    // assigned null first so the lambda can refer to itself.
                    elementResultCompletedHandler = (sender, e) =>
                    {
                        try
                        {
                            if (e?.IsDefinitiveResult != true)
                            {
                                return;
                            }

                            if (!e.Success && e.Exception != null)
                            {
                                cancellationTokenSource.Cancel();
                                workbookClient.DialogClient.ShowMessage(
                                    Strings.ElementsLoadUnexpectedError);
                            }
                        }
                        finally
                        {
                            if (e?.IsDefinitiveResult == true)
                            {
                                dataSession.ElementResultCompleted -= elementResultCompletedHandler;
                            }
                        }
                    };

                    // Subscribed before the forced refresh starts so that refresh's completion is
                    // observed.
                    dataSession.ElementResultCompleted += elementResultCompletedHandler;

                    // The cached result is kept only for its ElementsVersion, compared with the
                    // refreshed one below.
                    var cachedResults = await dataSession
                        .GetElementsAsync(GetElementsOption.ResultFromCache, CancellationToken.None)
                        .ConfigureAwait(false);

                    // Races the forced refresh against cancellation; the refresh is passed
                    // CancellationToken.None, so winning the race on cancellation only stops
                    // waiting and does not stop the refresh itself.
                    var refreshingTask = await
                        Task.WhenAny(
                                dataSession.GetElementsAsync(GetElementsOption.ForceRefreshResult, true, CancellationToken.None),
                                cancellationTaskSource.Task)
                            .ConfigureAwait(false);

                    // Rethrows the refresh failure as the task's AggregateException, so it leaves
                    // through the finally block; only ElementsVersionException is caught, and only
                    // when thrown directly.
                    if (refreshingTask.IsFaulted)
                    {
                        throw refreshingTask.Exception;
                    }

                    // If the cancellation task won, it is a Task<bool>, this test fails, and the
                    // earlier check result is kept.
                    if (refreshingTask is Task<ReportElementResult> resultTask)
                    {
                        // The checks are redone only when the version moved; e.g. cached version 5
                        // and refreshed version 6 triggers a recheck, while two null results
                        // compare equal and skip it.
                        if (resultTask.Result?.ElementsVersion != cachedResults?.ElementsVersion)
                        {
                            information = this.CanShowDetailsInternal(workbookClient, worksheetClient, locations, dataSession);
                            if (!information.CanShowDetails)
                            {
                                return GetFailedResult();
                            }
                        }
                    }

                    // Resolves the cell's criteria to element identities and confirms every type
                    // required to explore is present.
                    var validationResult = this.ValidateElements(workbookClient, worksheetClient, information.CombinedCellProperties, dataSession);

                    if (!validationResult.Valid)
                    {
                        return GetFailedResult();
                    }

                    var input = validationResult.ShowDetailInput;
                    // A caller-supplied helper wins; otherwise one is built from this data session
                    // and the valid report date, and it is used later to describe the elements in
                    // the sheet note.
                    input.ElementInfoHelper = elementInfoHelper ??
                        new ElementInfoHelper(
                            dataSession,
                            new ReportElementResultProvider(dataSession),
                            session.DocumentManager.GetValidReportDate(dataSession, applicationClient));

                    // Each identity is looked up in the element result; a missing node, or a value
                    // that is not a ReportElement, becomes a null entry in the sequence sent to
                    // the server.
                    showDetailsResult = await this.ShowDetailsInternal(
                            input.ElementIdentities.Select(e => input.ReportElementResult.GetElementNode(e)?.Value as ReportElement),
                            input,
                            progressClient,
                            cancellationTokenSource)
                        .ConfigureAwait(false);
                }
                catch (ElementsVersionException)
                {
                    // Starts a forced refresh without awaiting it, so a later attempt can see the
                    // newer element version, and returns the version error immediately.
                    _ = dataSession.GetElementsAsync(GetElementsOption.ForceRefreshResult, CancellationToken.None);
                    return new RuleResult { IsValid = false, ErrorMessage = Strings.ElementsVersionError };
                }
                finally
                {
                    // Runs on every exit from the try, including early returns and exceptions: the
                    // progress UI closes, the workbook leaves the running map, and listeners are
                    // told retrieval ended.
                    progressClient?.Finish();
                    this.runningWorkbooks.TryRemove(workbookClient.Identity, out _);
                    this.RetrievingDetailsCompleted?.Invoke(this, new UpdatingDataStatusChangedEventArgs(workbookClient.Identity));
                }

                TimingEventSource.Log.EventCompleted(EventType.ShowDetail, string.Empty);
                return showDetailsResult;
            }
        }

        /// <summary>
        /// Shows the details.
        /// </summary>
        /// <returns>The result of show details</returns>
        public async Task<RuleResult> ShowDetails()
        {
            // Passing null makes ShowDetails build its own element info helper.
            return await this.ShowDetails(null).ConfigureAwait(false);
        }

        /// <summary>
        /// Determines whether this instance can show details.
        /// </summary>
        /// <returns><c>true</c> if this instance can show details; otherwise, <c>false</c>.</returns>
        public bool CanShowDetails()
        {
            // Synchronous check on current state only: it does no refresh, but it applies the same
            // two gates that ShowDetails uses.
            var showDetailsData = this.GetShowDetailsData();
            var workbookClient = showDetailsData.WorkbookClient;
            var worksheetClient = showDetailsData.WorksheetClient;
            var locations = showDetailsData.Locations;
            var dataSession = showDetailsData.DataSession;

            var information = this.CanShowDetailsInternal(workbookClient, worksheetClient, locations, dataSession);
            if (!information.CanShowDetails)
            {
                return false;
            }

            return this.ValidateElements(workbookClient, worksheetClient, information.CombinedCellProperties, dataSession).Valid;
        }

        /// <summary>
        /// Cancel the show details if any are in progress.
        /// </summary>
        /// <param name="workbookIdentity">Identity of the workbook to cancel updates for.</param>
        public void CancelShowDetailsIfInProgress(Identity workbookIdentity)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            // Does nothing when no run is registered for that workbook.
            if (this.runningWorkbooks.TryGetValue(workbookIdentity, out var cancellationTokenSource))
            {
                cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Determines whether this instance is currently retrieving details.
        /// </summary>
        /// <param name="workbookClient">The client to determine whether of not it is showing details at the time the method is called.</param>
        /// <returns><see langword="true" /> if the instance is running otherwise <see langword="false" />.</returns>
        public bool IsRetrievingDetails(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            return this.runningWorkbooks.ContainsKey(workbookClient.Identity);
        }

        /// <summary>
        /// Determines whether any instance is currently retrieving details.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is retrieving details; otherwise, <c>false</c>.
        /// </returns>
        public bool IsRetrievingDetails() => !this.runningWorkbooks.IsEmpty;

        /// <summary>
        /// Returns IsValid true both when the run is cancelled and when the result is not a table,
        /// so the caller shows no message in those cases; a table with data is written to a new
        /// sheet, an empty table gives the no-data message, and a failed result gives its first
        /// error message.
        /// </summary>
        private async Task<RuleResult> ShowDetailsInternal(
            IEnumerable<ReportElement> elements,
            ShowDetailInput input,
            IProgressClient progressClient,
            CancellationTokenSource cancellationTokenSource)
        {
            progressClient.Report(new ProgressStatus(Strings.ShowDetailsGettingDetailsStatus));

            var calendarResult = await input.DataSession.CalendarManager.GetCalendarResultAsync().ConfigureAwait(false);

            // The payload carries the calendar result and the element version the identities were
            // resolved against.
            var actionPayload = new CustomCoordinateActionPayload(
                calendarResult,
                input.ReportElementResult.ElementsVersion);

            var request = new CustomCoordinateActionRequest(
                this.actionId,
                coordinateElements: elements,
                actionPayload);

            var provider = await this.dataAccessClient.CreateCoordinateActionResultProviderAsync().ConfigureAwait(false);

            var coordinateActionResult = await provider.GetCoordinateActionResultAsync(
                                                        request,
                                                        cancellationTokenSource.Token)
                                                        .ConfigureAwait(false);

            var result = coordinateActionResult as TableCoordinateActionResult;

            // Checked after the provider call returns, so a cancellation during the request
            // discards whatever result came back.
            if (cancellationTokenSource.IsCancellationRequested)
            {
                return new RuleResult { IsValid = true };
            }

            if (result == null)
            {
                return new RuleResult { IsValid = true };
            }

            if (result.Success)
            {
                if (result.Value.HasData)
                {
                    var stopWatch = Stopwatch.StartNew();
                    await this.ProcessShowDetailResult(result, input, progressClient, cancellationTokenSource.Token).ConfigureAwait(false);
                    stopWatch.Stop();

                    this.SendShowDetailsPerformanceTelemetry(input, result, stopWatch.ElapsedMilliseconds);
                    return new RuleResult { IsValid = true };
                }

                return new RuleResult
                {
                    IsValid = false,
                    ErrorMessage = Strings.ShowDetailsNoDataMessage
                };
            }
            else
            {
                var ruleResult = new RuleResult
                {
                    IsValid = false,
                    ErrorMessage = result.Messages.FirstOrDefault(m => m.MessageType == ResultMessageType.Error)?.Message
                };

                // A non-empty UndefinedTableInfo is also reported as missing-coordinate-action
                // feature telemetry, alongside the error result.
                if (!string.IsNullOrEmpty(result.UndefinedTableInfo))
                {
                    input.DataSession.TrackTelemetry(new TelemetryFeatureData(
                                                         DateTime.UtcNow,
                                                         this.session.CurrentInstance.Id.ToString(),
                                                         CommonStrings.ProductName,
                                                         result.UndefinedTableInfo,
                                                         FeatureUse.MissingCoordinateAction.GetDescription()));
                }

                return ruleResult;
            }
        }

        /// <summary>
        /// Adds the local sheet-writing time as a step named sheetProcessing to the server's timing
        /// steps and reports their sum; e.g. steps of 120 and 30 ms plus 50 ms of sheet work give a
        /// total of 200. When the server sent no timings, nothing is reported.
        /// </summary>
        private void SendShowDetailsPerformanceTelemetry(
            ShowDetailInput input,
            TableCoordinateActionResult result,
            long sheetProcessingTime)
        {
            if (result.TimingResults.IsNullOrEmpty())
            {
                return;
            }

            var timingResults = result.TimingResults.Append(new KeyValuePair<string, long>(
                "sheetProcessing",
                sheetProcessingTime));

            var performanceResult =
                new PerformanceResult
                {
                    Name = "showDetailsTime",
                    Time = timingResults.Sum(step => step.Value),
                    NumericResults = timingResults
                };

            input.DataSession.TrackTelemetry(new TelemetryPerformanceData(
                DateTime.UtcNow,
                this.session.CurrentInstance.Id.ToString(),
                CommonStrings.ProductName,
                Guid.NewGuid(),
                input.WorkbookClient.GetDocumentId().ToString("N"),
                new List<PerformanceResult> { performanceResult }));
        }

        /// <summary>
        /// Gathers the active workbook, its active sheet, the current selection and the workbook's
        /// data session; only a missing workbook short-circuits to an all-null tuple.
        /// </summary>
        private (IWorkbookClient WorkbookClient,
            IWorksheetClient WorksheetClient,
            IEnumerable<ILocationInfo> Locations,
            DataSession DataSession) GetShowDetailsData()
        {
            var workbookClient = this.applicationClient.GetActiveWorkbookClient();
            if (workbookClient == null)
            {
                return (null, null, null, null);
            }

            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            var locations = this.applicationClient.LocationProvider.GetSelectedLocations();
            var dataSession = this.session.GetDataSession(workbookClient.Identity);

            return (workbookClient, worksheetClient, locations, dataSession);
        }

        /// <summary>
        /// Gates in order: a reporting workbook, a reporting sheet, exactly one selected location,
        /// and that location being a cell. The first failure returns false with no properties, and
        /// a null workbook or sheet fails through the null-conditional checks.
        /// </summary>
        private (bool CanShowDetails, CombinedProperties CombinedCellProperties) CanShowDetailsInternal(
            IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            IEnumerable<ILocationInfo> locations,
            DataSession dataSession)
        {
            if (workbookClient?.IsReportingWorkbook != true)
            {
                return (false, null);
            }

            if (worksheetClient?.IsReportingSheet != true)
            {
                return (false, null);
            }

            if (!locations.HasOnlyOneItem())
            {
                return (false, null);
            }

            var location = locations.Single();
            if (location.TargetIdentity != LocationInfo.CellLocationInfoIdentity)
            {
                return (false, null);
            }

            return this.IsIntersectionValid(dataSession, workbookClient, worksheetClient, location);
        }

        /// <summary>
        /// The parameter session is the workbook's data session and shadows the field;
        /// this.session, the application session, is used only to fetch the document.
        /// </summary>
        private (bool Valid, CombinedProperties CombinedCellProperties) IsIntersectionValid(
            DataSession session,
            IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            ILocationInfo location)
        {
            var document = this.session.DocumentManager.GetDocument(workbookClient.GetDocumentId());

            if (document == null)
            {
                return (false, null);
            }

            var sheet = document.GetSheet(worksheetClient.GetSheetId());

            if (sheet == null)
            {
                return (false, null);
            }

            var elementResult = new ReportElementResultProvider(session);

            // The criteria context treats as required both the default elements and every element
            // of a type that is currently restricted; either part contributes nothing when its
            // source is null or empty.
            var requiredElements =
                (elementResult.Defaults?.Select(d => d.Id) ?? Enumerable.Empty<ReportElementIdentity>())
                .Concat(elementResult.RestrictedTypes.IsNullOrEmpty()
                    ? Enumerable.Empty<ReportElementIdentity>()
                    : elementResult.RestrictedTypes.Where(t => elementResult.IsTypeRestricted(t))
                        .SelectMany(t => elementResult.GetRestrictedElements(t)).Select(e => e.Id));

            var reportContext = new ReportContext(
                session.DataInstance,
                elementResult,
                defaults: requiredElements,
                elementResult.HierarchyResult)
            {
                CriteriaProviderOptions = CriteriaProviderOptions.UseElementCriteriaAsParameters
            };

            var reportDefinition = document.GetDefinition<ReportDocumentDefinition>();
            var criteriaProvider = new CriteriaProvider(
                workbookClient.FullName,
                reportDefinition,
                workbookClient.LocationManager,
                session.CalendarManager,
                reportContext);

            var cellAddress = LocationHelper.GetCellAddress(location);

            // Combines the cell's own properties with those of its row and column at the selected
            // address.
            var combinedCellProperties =
                criteriaProvider.GetCellProperties(sheet, cellAddress.Row, cellAddress.Column);

            // Valid only when the cell is a real intersection, carries criteria and has no label.
            var validCombinedCellProperties =
                IsIntersectionValid(combinedCellProperties) &&
                combinedCellProperties.Properties.HasCriteria &&
                combinedCellProperties.Properties.Label == null;

            return (validCombinedCellProperties, combinedCellProperties);
        }

        /// <summary>
        /// Resolves the cell's criteria into filtered element identities from the cached element
        /// result, blocking on the async call. Fails if any identity is unknown, or if a type
        /// listed in ElementsRequiredToExplore is absent; e.g. required types A and B with
        /// identities only of type A is invalid. A null properties object or no cached elements
        /// fails early.
        /// </summary>
        private (bool Valid, ShowDetailInput ShowDetailInput) ValidateElements(
            IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            CombinedProperties combinedCellProperties,
            DataSession session)
        {
            if (combinedCellProperties == null)
            {
                return (false, null);
            }

            var document = this.session.DocumentManager.GetDocument(workbookClient.GetDocumentId());
            var reportDefinition = document.GetDefinition<ReportDocumentDefinition>();

            var elementResult = session.GetElements(GetElementsOption.ResultFromCache);

            if (elementResult == null)
            {
                return (false, null);
            }

            var reportElementHelper = new ReportElementHelper(elementResult, session.DataInstance, session.CalendarManager);

            var filteredElementIdentitySet = reportElementHelper
                .GetFilteredElementIdentitiesAsync(
                    combinedCellProperties.Properties,
                    reportDefinition.ReportDate)
                .GetAwaiter().GetResult();

            if (filteredElementIdentitySet.UnknownIdentities.Count > 0)
            {
                return (false, null);
            }

            var identities = filteredElementIdentitySet.FilteredIdentities;
            var elementTypes = identities.Select(e => e.ElementType).Distinct();
            var elementRequired = elementResult
                .ElementsRequiredToExplore.Any(e => !elementTypes.Contains(e));

            var input = new ShowDetailInput(
                session,
                elementResult,
                identities,
                workbookClient,
                worksheetClient,
                combinedCellProperties.CellAddress);

            // The input is built even when the required-type check fails; callers use it only when
            // Valid is true.
            return (!elementRequired, input);
        }

        /// <summary>
        /// An intersection is either a cell with its own properties, or a cell covered by both row
        /// and column properties; a row alone does not qualify, and a null object gives false.
        /// </summary>
        private static bool IsIntersectionValid(CombinedProperties combinedCellProperties) =>
            combinedCellProperties?.CellProperties != null ||
                (combinedCellProperties?.RowProperties != null &&
                combinedCellProperties?.ColumnProperties != null);

        /// <summary>
        /// TryExecute wraps the work with the presentation timeout and progress text. Inside, it
        /// creates the sheet on the UI thread, streams cells through the presenter, deletes the
        /// sheet if cancellation arrived while filling, and otherwise adds the element note and
        /// focuses the new sheet.
        /// </summary>
        private async Task ProcessShowDetailResult(
            TableCoordinateActionResult result,
            ShowDetailInput input,
            IProgressClient progress,
            CancellationToken cancellationToken)
        {
            await this.applicationClient.TryExecute(
                () =>
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    IWorksheetClient sheetClient = null;

                    // Sheet creation and naming run on the UI thread; sheetClient is passed out
                    // through the closure.
                    this.applicationClient.ExecuteOnUIThread(() =>
                    {
                        progress.Report(
                            new ProgressStatus(Strings.ShowDetailsCreatingSheetStatus));
                        sheetClient = CreateSheet(input);
                        progress.Report(
                            new ProgressStatus(Strings.ShowDetailsUpdatingSheetStatus));
                        return true;
                    });

                    // With no sheet there is nothing to fill, so the method stops without writing
                    // or focusing anything.
                    if (sheetClient == null)
                    {
                        return;
                    }

                    // The IEmptyGridPresenter handles the batch process.
                    var presenter = sheetClient.GetEmptyGridPresenter(this.applicationClient);
                    if (presenter == null)
                    {
                        return;
                    }

                    var metaDataCellAddress = new CellAddress(FirstMetaDataRowIndex, FirstMetaDataColumnIndex);
                    presenter.Update(
                        this.GetCellValues(cancellationToken, result, input, metaDataCellAddress),
                        cancellationToken);

                    // A run cancelled during the fill leaves a partial sheet, which is deleted
                    // rather than left behind.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        sheetClient.DeleteSheet();
                        return;
                    }

                    // Add meta data related to operation at the end (after list is exhasuted) to keep the implementation simple
                    sheetClient.GridPresenter.AddCellNote(metaDataCellAddress, GetElementsDescription(input));

                    sheetClient.Focus();
                },
                true,
                ConfigurationInfo.Instance.PresentationTimeout,
                progress,
                progress.Status,
                Strings.WaitingToUpdateProgressStatusText,
                cancellationToken)
            .ConfigureAwait(false);
        }

        /// <summary>
        /// Lazy iterator, so cells are produced only as the presenter consumes them. The first item
        /// is the run-time text at the metadata address; each result cell follows at (3 + row, 1 +
        /// column), e.g. row 197, column 2 goes to (200, 3).
        /// </summary>
        private IEnumerable<CellValueItem> GetCellValues(
            CancellationToken cancellationToken,
            TableCoordinateActionResult result,
            ShowDetailInput input,
            CellAddress metaDataCellAddress)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                yield break;
            }

            var runDateTimeAndTimeZone = GetLocalTimeAndTimeZone(input.RunDate);
            yield return new CellValueItem(
                metaDataCellAddress,
                new CellValue<string>(runDateTimeAndTimeZone));

            foreach (var item in result.Value.Cells)
            {
                var rowIndex = FirstRowIndex + item.Row;

                // Provides a cancellation point during potentially long batching.
                if (rowIndex % BatchCellsCancellationCounter == 0 && cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                yield return new CellValueItem(
                    new CellAddress(
                        rowIndex,
                        FirstColumnIndex + item.Column),
                    new CellValue<string>(item.Value));
            }
        }

        /// <summary>
        /// Creates a non-reporting sheet from the source sheet's name, then renames it with a
        /// unique name built from the source sheet name and the selected cell's address string.
        /// </summary>
        private static IWorksheetClient CreateSheet(ShowDetailInput input)
        {
            var sheetName = input.WorksheetClient.SheetName;
            var newSheetName = input.WorkbookClient.CreateNonReportingSheet(sheetName);
            var sheetClient = input.WorkbookClient.GetWorksheetClient(newSheetName);
            var selectedValue = input.WorkbookClient.GetCellAddressString(input.SelectedAddress);

            sheetClient.SheetName = input.WorkbookClient.GetUniqueSheetName(new UniqueStringInput(
                Resources.ShowDetailSheetNameFormat, new[] { sheetName, selectedValue }, 0,
                Resources.ShowDetailSheetNameWithUniqueIdFormat, new[] { sheetName, selectedValue, null }, 0, 2));

            return sheetClient;
        }

        /// <summary>
        /// Lists the names of the filtered elements, one per line, each followed by a newline; no
        /// elements yield an empty string.
        /// </summary>
        private static string GetElementsDescription(ShowDetailInput input)
        {
            var criteria = new ReportCriteria(
                input.DataSession.DataInstance,
                input.ElementIdentities);

            var elementInfoList = input.ElementInfoHelper
                .GetReportElementsInfo(
                    criteria,
                    false,
                    null,
                    true,
                    true);

            var infoBuilder = new StringBuilder();
            foreach (var info in elementInfoList)
            {
                infoBuilder.Append(info.Name);
                infoBuilder.Append(Environment.NewLine);
            }

            return infoBuilder.ToString();
        }

        /// <summary>
        /// Chooses the daylight or standard name of the local time zone, depending on whether the
        /// run time falls in daylight saving time, and formats both with the current culture.
        /// </summary>
        private static string GetLocalTimeAndTimeZone(DateTime runDateTime)
        {
            var localTimeZone = TimeZoneInfo.Local;

            var localTimeZoneName = localTimeZone.IsDaylightSavingTime(runDateTime)
                ? localTimeZone.DaylightName
                : localTimeZone.StandardName;

            return string.Format(
                CultureInfo.CurrentCulture,
                Strings.ShowDetailCreatedTimeFormat,
                runDateTime,
                localTimeZoneName);
        }

        /// <summary>
        /// The same generic validation message returned when there is no active workbook.
        /// </summary>
        internal static RuleResult GetFailedResult() => new RuleResult
        {
            IsValid = false,
            ErrorMessage = Strings.ShowDetailValidationMessage
        };

        /// <summary>
        /// Carries what validation resolved to the later stages. RunDate is taken when the instance
        /// is built during validation, and ElementInfoHelper is settable because ShowDetails
        /// assigns it after validation.
        /// </summary>
        private class ShowDetailInput
        {
            public ShowDetailInput(
                DataSession dataSession,
                ReportElementResult reportElementResult,
                IEnumerable<ReportElementIdentity> elementIdentities,
                IWorkbookClient workbookClient,
                IWorksheetClient worksheetClient,
                CellAddress selectedAddress)
            {
                this.ReportElementResult = reportElementResult;
                this.DataSession = dataSession;
                this.ElementIdentities = elementIdentities;
                this.WorkbookClient = workbookClient;
                this.WorksheetClient = worksheetClient;
                this.SelectedAddress = selectedAddress;
            }

            public ReportElementResult ReportElementResult { get; }

            public DataSession DataSession { get; }

            public IEnumerable<ReportElementIdentity> ElementIdentities { get; }

            public IWorkbookClient WorkbookClient { get; }

            public IWorksheetClient WorksheetClient { get; }

            public CellAddress SelectedAddress { get; }

            public DateTime RunDate { get; } = DateTime.Now;

            public IElementInfoHelper ElementInfoHelper { get; set; }
        }
    }
}
