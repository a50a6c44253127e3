/*
 * Runs per-sheet editing sessions in which users type values into report cells and write them back
 * through a write-coordinates service. EnableSetValues validates a selection and asks a
 * writable-coordinate service which cells can be written. It creates set-values locations for
 * them, highlights the editable ones and starts listening to sheet events. While a session is
 * active, its SetValuesState stores edited values as pending changes and marks them with a font.
 * SetValues gathers those values, writes them under a progress dialog, clears them on success and
 * marks cells reported with formula errors. Sessions live in a dictionary keyed by workbook
 * identity and then sheet id; enabling and disabling raise SetValuesToggled, and pending-change
 * counts reach HasPendingChangesUpdated through a callback given to each state.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public class SetValuesService : ISetValuesService, ISetValuesInfoProvider
    {
        private readonly DocumentManager documentManager;
        private readonly IReportCellProvider cellProvider;
        private readonly ISetValuesCoreServicesFactory coreServicesFactory;
        private readonly IApplicationSettings applicationSettings;
        private readonly IClientInstanceDataAccessProvider instanceDataAccessProvider;
        private readonly ISettingsProvider settingsProvider;
        private readonly ISpreadsheetApplicationClient applicationClient;

        /// <summary>
        /// Outer key is the workbook identity, inner key the sheet id. A workbook entry is removed
        /// once its last sheet is disabled, so a present outer key always means at least one active
        /// sheet; IsSetValuesEnabled() relies on this when it tests Count.
        /// </summary>
        private readonly Dictionary<Identity, Dictionary<Guid, SetValuesState>> setValuesState = new Dictionary<Identity, Dictionary<Guid, SetValuesState>>();

        /// <summary>
        /// Fallback passed to the settings provider for the "EditableCellsLimit" key;
        /// EnableSetValues fails when more editable locations than the limit are found.
        /// </summary>
        private const int DefaultEditableCellsLimit = 10000;

        /// <summary>
        /// Raised with true after a sheet's state is stored and with false after it is removed, so
        /// handlers that query this service see the new state.
        /// </summary>
        public event EventHandler<SetValuesEventArgs> SetValuesToggled;
        /// <summary>
        /// Forwarded from each SetValuesState through the callback built in EnableSetValues,
        /// carrying whether the sheet had and now has pending changes.
        /// </summary>
        public event EventHandler<HasPendingChangesEventArgs> HasPendingChangesUpdated;

        /// <summary>
        /// Application settings and the settings provider are read from the application client, so
        /// they follow whichever client is injected.
        /// </summary>
        public SetValuesService(
            DocumentManager documentManager,
            IClientInstanceDataAccessProvider instanceDataAccessProvider,
            IReportCellProvider cellProvider,
            ISetValuesCoreServicesFactory coreServicesFactory,
            ISpreadsheetApplicationClient applicationClient)
        {
            this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
            this.instanceDataAccessProvider = Throw.IfNull(instanceDataAccessProvider, nameof(instanceDataAccessProvider));
            this.cellProvider = Throw.IfNull(cellProvider, nameof(cellProvider));
            this.coreServicesFactory = Throw.IfNull(coreServicesFactory, nameof(coreServicesFactory));
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.applicationSettings = applicationClient.ApplicationSettings;
            this.settingsProvider = applicationClient.SettingsProvider;
            this.applicationClient = applicationClient;
        }

        /// <summary>
        /// Returns false, changing nothing, when the workbook or the sheet has no session.
        /// Otherwise it removes all grid formatting, clears pending changes (which raises the
        /// pending-changes callback when there were any) and detaches the sheet event handlers
        /// before dropping the entry.
        /// </summary>
        public async Task<bool> DisableSetValuesAsync(IWorkbookClient workbookClient, IWorksheetClient worksheetClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            Throw.IfNull(worksheetClient, nameof(worksheetClient));

            if (!setValuesState.TryGetValue(workbookClient.Identity, out var sheetStates))
            {
                return false;
            }

            var sheetId = worksheetClient.GetSheetId();

            if (!sheetStates.TryGetValue(sheetId, out var state))
            {
                return false;
            }

            if (state != null)
            {
                state.GridFormatter.ResetAll();
                state.CleanUp();
            }

            sheetStates.Remove(sheetId);

            // When the last sheet of a workbook is disabled, the workbook entry is removed and the
            // workbook's set-values location map is deleted. This keeps the rule that an outer
            // entry never holds an empty sheet dictionary.
            if (sheetStates.Count == 0)
            {
                setValuesState.Remove(workbookClient.Identity);
                await workbookClient.DeleteLocationMapAsync(LocationInfo.SetValuesCategory).ConfigureAwait(false);
            }

            SetValuesToggled?.Invoke(this, new SetValuesEventArgs(workbookClient.Identity, sheetId, false));
            return true;
        }

        /// <summary>
        /// The selection is valid only if the active sheet has a report definition, every location
        /// has the same target identity and that identity is not the plain cell one, and the cell
        /// provider reports at least one editable intersection.
        /// </summary>
        public RuleResult CanSetValues(IWorkbookClient workbookClient, IEnumerable<ILocationInfo> locations)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            Throw.IfNull(locations, nameof(locations));

            // One result object is shared by every failure path; the local
            // GetInvalidSelectionResult function fills in its message. Failures before the loop
            // carry no message.
            var invalidResult = new RuleResult() { IsValid = false };
            if (!locations.Any())
            {
                return invalidResult;
            }

            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            if (worksheetClient == null)
            {
                return invalidResult;
            }

            var document = documentManager.GetDocument(workbookClient.GetDocumentId());
            if (document == null)
            {
                return invalidResult;
            }

            var sheet = document.GetSheet(worksheetClient.GetSheetId());
            if (sheet == null)
            {
                return invalidResult;
            }

            var report = sheet.GetDefinition<ReportSheetDefinition>();
            if (report == null)
            {
                return invalidResult;
            }

            LocationInfoIdentity locationInfoID = null;
            // The cache serves every location lookup in the loop and is cleared after the loop
            // finishes.
            var cache = workbookClient.LocationManager.CreateCache();
            var reportParts = new List<ReportPart>();

            foreach (var info in locations)
            {
                var location = workbookClient.LocationManager.GetLocation(info, cache);
                var currentLocationInfoIdentity = LocationHelper.GetTargetLocationInfoIdentity(info);

                // A plain cell location is rejected at once with the mixed-location message.
                if (currentLocationInfoIdentity == LocationInfo.CellLocationInfoIdentity)
                {
                    return GetInvalidSelectionResult();
                }

                // The first location's identity becomes the reference. For example, identities X,
                // X, X pass, while X, X, Y return the mixed-location error at the third location.
                if (locationInfoID == null)
                {
                    locationInfoID = currentLocationInfoIdentity;
                }
                else if (locationInfoID != currentLocationInfoIdentity)
                {
                    return GetInvalidSelectionResult();
                }

                // Locations that fall in no report part are still passed to the cell provider
                // below; they just add no part.
                var part = report.GetPart(location);
                if (part != null)
                {
                    reportParts.Add(part);
                }
            }

            cache.Clear();

            var containsEditableCells = cellProvider.GetReportCells(sheet, locations, reportParts).Any(p => p.IntersectionType == ReportCellType.Editable);

            RuleResult GetInvalidSelectionResult()
            {
                invalidResult.ErrorMessage = Strings.EnableSetValuesMixedLocationTypesError;
                return invalidResult;
            }

            if (containsEditableCells)
            {
                return new RuleResult() { IsValid = true };
            }

            // No editable cells and no report parts at all produce the mixed-location message;
            // parts without editable cells produce the general error message.
            if (reportParts.Count == 0)
            {
                return GetInvalidSelectionResult();
            }

            invalidResult.ErrorMessage = Strings.EnableSetValuesGeneralError;
            return invalidResult;
        }

        /// <summary>
        /// Validates the selection, asks for writable coordinates, then builds a SetValuesState
        /// holding one location per returned cell plus one per selected location. It captures the
        /// editable cells' current values and starts tracking edits before the state is stored.
        /// Every failure returns an unsuccessful result with a message instead of throwing; only
        /// input or setup problems throw.
        /// </summary>
        public async Task<EnableSetValuesResult> EnableSetValues(IWorkbookClient workbookClient, IEnumerable<ILocationInfo> locations)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            Throw.IfNullOrEmpty(locations, nameof(locations));

            // All locations must map to exactly one sheet scope, because one state is built per
            // sheet.
            var reportScope = ReportScopeBuilder.CreateReportScope(locations);
            if (reportScope.SheetCount != 1)
            {
                throw new InvalidOperationException("locations must all be on the same sheet");
            }

            var document = documentManager.GetDocument(workbookClient.GetDocumentId());
            var bookName = workbookClient.FullName;
            var report = document.GetDefinition<ReportDocumentDefinition>();
            var sheetScope = reportScope.SheetScopes.First();

            // Runs the multiple-types rule against the sheet scope before any workbook or service
            // work.
            var result = PerformValidations(workbookClient, document, bookName, report, sheetScope);

            if (!result.IsValid)
            {
                return new EnableSetValuesResult(false, result.ErrorMessage);
            }

            IWorksheetClient worksheetClient = null;

            // TryExecute reports false when the application can't run the call, which is reported
            // as busy rather than thrown.
            var success = applicationClient.TryExecute(() => worksheetClient = workbookClient.GetWorksheetClient(sheetScope.SheetId));
            if (!success)
            {
                return new EnableSetValuesResult(false, Strings.SetValuesApplicationBusyMessage);
            }

            var service = coreServicesFactory.CreateWritableCoordinateService();

            var results = await service.GetWritableCoordinates(document, bookName, reportScope).ConfigureAwait(false);

            if (results == null)
            {
                return new EnableSetValuesResult(false, Strings.EnableSetValuesReadOnlyError);
            }

            // The first service message is shown if there is one; otherwise the generic read-only
            // message is used.
            if (!results.Succeeded)
            {
                var readOnlyMessage = results.Messages?.FirstOrDefault()?.Message ?? Strings.EnableSetValuesReadOnlyError;

                return new EnableSetValuesResult(false, readOnlyMessage);
            }

            if (report == null)
            {
                throw new InvalidOperationException("The report definition of the current document is not expected to be null.");
            }

            var sheetInfo = new SheetInfo(sheetScope.SheetId);

            // The rounding factor from the report options later scales every numeric edit. The
            // callback is how the state raises HasPendingChangesUpdated on this service.
            var setValueState = new SetValuesState(
                sheetInfo,
                workbookClient,
                worksheetClient,
                report.Options.Rounding.GetRoundingFactor(),
                applicationSettings.PendingChangesFontColor,
                args => HasPendingChangesUpdated?.Invoke(this, args));

            // Becomes true at the first cell whose coordinate info is missing or not read-only.
            // For example, read-only, read-only, then a cell with null info gives true at the
            // third cell.
            var hasReadWritableCell = false;
            var createLocations = new List<CreateLocationArguments>();
            var cellResultsMap = new Dictionary<Guid, CoordinateInfoResult>();

            foreach (var cellResult in results.CellResults)
            {
                if (!hasReadWritableCell)
                {
                    hasReadWritableCell = cellResult.CoordinateInfo?.IsReadOnly != true;
                }

                // Each cell result gets a new correlation id, so the location created for it can
                // be matched back to its coordinate info after CreateLocations.
                var createLocationArgs = new CreateLocationArguments(GetLocationInfo(cellResult.CellAddress, sheetInfo, bookName), Guid.NewGuid());

                createLocations.Add(createLocationArgs);
                cellResultsMap[createLocationArgs.CorrelationId] = cellResult;
            }

            // If every returned cell is read-only, the method fails before any location is
            // created.
            if (!hasReadWritableCell)
            {
                return new EnableSetValuesResult(false, Strings.EnableSetValuesReadOnlyError);
            }

            // Selected locations are created with correlation ids that are not in the map, so they
            // become plain set-values locations, which GetSetValuesScope later turns into a report
            // scope.
            foreach (var location in locations)
            {
                var createLocationArgs = new CreateLocationArguments(GetLocationInfo(LocationHelper.GetCellAddress(location), sheetInfo, bookName), Guid.NewGuid());

                createLocations.Add(createLocationArgs);
            }

            var editableLocations = new List<Location>();

            // A correlation id found in the map marks a coordinate cell; any other id marks a
            // selected location.
            foreach (var createdLocation in workbookClient.LocationManager.CreateLocations(createLocations))
            {
                if (cellResultsMap.TryGetValue(createdLocation.CorrelationId, out var coordinateInfo))
                {
                    setValueState.AddCoordinate(createdLocation.Location, coordinateInfo.CoordinateInfo);

                    // If a range is read-only, most of the cells are read-only, too, but some of them can be read-write.
                    // We need to skip editing read-only cells.
                    if (coordinateInfo.CoordinateInfo?.IsReadOnly != true)
                    {
                        editableLocations.Add(createdLocation.Location);
                    }
                }
                else
                {
                    setValueState.AddLocation(createdLocation.Location);
                }
            }

            // With the default of 10000, 10000 editable cells pass and 10001 fail with a message
            // that includes the limit.
            var editableCellsLimit = settingsProvider.GetValue("EditableCellsLimit", DefaultEditableCellsLimit);
            if (editableLocations.Count > editableCellsLimit)
            {
                var limitMessage = string.Format(CultureInfo.CurrentCulture, Strings.SetValuesSelectedRangeLimitError, editableCellsLimit);
                return new EnableSetValuesResult(false, limitMessage);
            }

            // Reads the current values of the editable cells; HandleChanges compares later edits
            // against these values.
            setValueState.SetEditableLocations(editableLocations);

            // Fill highlighting is optional; edit tracking doesn't depend on it.
            if (report.Options.HighlightSetValuesEditableCells)
            {
                // Set Value grid formatting
                setValueState.GridFormatter.SetFormat(
                    editableLocations,
                    FormatProperty.FillColor,
                    setValueState.SetValuesWorkbook.GetFormat(applicationSettings.EditableCellsFillColor));
            }

            // Tracking starts only after the baseline values are in place, because HandleChanges
            // reads editableLocations as soon as an event arrives.
            setValueState.StartTrackingEdits();

            // Dictionary.Add throws if this sheet already has a session, so a sheet has to be
            // disabled before it can be enabled again.
            setValuesState
                .GetOrAdd(workbookClient.Identity, _ => new Dictionary<Guid, SetValuesState>())
                .Add(sheetScope.SheetId, setValueState);

            SetValuesToggled?.Invoke(this, new SetValuesEventArgs(workbookClient.Identity, sheetScope.SheetId, true));

            return new EnableSetValuesResult(true);
        }

        /// <summary>
        /// Errored cells are included in the write by default.
        /// </summary>
        public async Task<SetValuesResult> SetValues(Identity workbookIdentity, Guid sheetId)
        {
            var result = await SetValues(workbookIdentity, sheetId, false).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Writes the sheet's pending changes in stages: collect values, write, clear changes and
        /// compute scope, then update error formatting. Each UI-thread step goes through
        /// ExecuteWithRetry, and cancellation is checked between stages.
        /// </summary>
        public async Task<SetValuesResult> SetValues(Identity workbookIdentity, Guid sheetId, bool excludeErrors)
        {
            Throw.IfNull(workbookIdentity, nameof(workbookIdentity));
            Throw.IfEmpty(sheetId, nameof(sheetId));

            var state = GetState(workbookIdentity, sheetId);

            // Throws when no state exists or the state has nothing pending; callers are expected
            // to check HasPendingChanges first.
            if (state?.HasChanges != true)
            {
                throw new InvalidOperationException("The specified sheet doesn't any changes.");
            }

            if (sheetId != state.SetValueSheetInfo.SheetKey)
            {
                throw new InvalidOperationException("The specified sheet doesn't match the sheet that has changes.");
            }

            // A busy application returns a failed result with a message before any progress dialog
            // is shown.
            if (applicationClient.IsBusy)
            {
                return new SetValuesResult(new WriteCoordinatesResult(false), null as ReportScope, false, Strings.SetValuesApplicationBusyMessage);
            }

            // The progress client is given this token source, so a cancel from the dialog reaches
            // every ThrowIfCancellationRequested and the write call.
            using var cancellationTokenSource = new CancellationTokenSource();
            var progressClient = applicationClient.GetProgressClient(false, Strings.SetValuesProgressDialogTitle, cancellationTokenSource);

            progressClient.Report(new ProgressStatus(Strings.SetValuesProcessingEditsStatus));
            await progressClient.WaitForReady().ConfigureAwait(false);

            // The cache is created inside the first retry step and is cleared in finally on every
            // exit path, including the early return when there are no changes.
            ILocationCache cache = null;
            // Set just before the write call, so a cancellation can tell whether data may already
            // have been submitted.
            var writeStated = false;

            try
            {
                // The document name is set to the workbook's current full name, because that name
                // is used as the book name for the location cache and for the error-cell location
                // infos below.
                var document = documentManager.GetDocument(state.SetValuesWorkbook.GetDocumentId())
                    ?? throw new InvalidOperationException("The specified document doesn't exist");
                document.Name = state.SetValuesWorkbook.FullName;

                var sheet = document.GetSheet(sheetId)
                    ?? throw new InvalidOperationException("The specified sheet doesn't exist in the document.");

                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                IWriteCoordinatesService writeCoordinateService = null;

                // Runs on the UI thread with retry. It refreshes locations, builds the cache and
                // enumerates the pending values. ToList matters here: GetValues is an iterator,
                // and its removal of changes that no longer resolve to a cell, together with its
                // callback, only runs when it is enumerated fully.
                var changes = await ExecuteWithRetry(
                    () =>
                    {
                        writeCoordinateService = coreServicesFactory.CreateWriteCoordinatesService();
                        cache = new UpdateLocationsService(state.SetValuesWorkbook.LocationManager, documentManager, document)
                            .UpdateAndGetLocationCache(document.Name, sheet, true);

                        return state.GetValues(excludeErrors, cache).ToList();
                    },
                    progressClient,
                    Strings.SetValuesProcessingEditsApplicationBusyProgressStatus,
                    cancellationTokenSource.Token).ConfigureAwait(false);

                // Pending changes may have been emptied by GetValues when none of their locations
                // still resolved; this returns a failed result without a message.
                if (changes.Count == 0)
                {
                    return new SetValuesResult(new WriteCoordinatesResult(false), null as ReportScope, false);
                }

                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                progressClient.Report(new ProgressStatus(Strings.SetValuesSubmittingDataStatus));
                await progressClient.WaitForReady().ConfigureAwait(false);

                writeStated = true;

                var result = await writeCoordinateService.WriteCoordinatesAsync(
                    document, sheet, changes, cache, cancellationTokenSource.Token).ConfigureAwait(false);

                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                progressClient.Report(new ProgressStatus(Strings.SetValuesUpdatingSheetStatus));
                await progressClient.WaitForReady().ConfigureAwait(false);

                ReportScope scope = null;

                // On success, pending changes are cleared first (resetting their font and raising
                // the callback) and the scope of the selected locations is then computed on the UI
                // thread.
                if (result.Succeeded)
                {
                    scope = await ExecuteWithRetry(
                        () =>
                        {
                            state.ClearChanges();
                            return GetSetValuesScope(workbookIdentity, sheetId);
                        },
                        progressClient,
                        Strings.WaitingToUpdateProgressStatusText,
                        cancellationTokenSource.Token).ConfigureAwait(false);
                }

                // A clean write has no messages; its earlier error cells are cleared below.
                if (result.Messages != null || result.Succeeded)
                {
                    cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    var errorLocations = new List<Location>();

                    // Only cell formula errors are used. Each message's row and column are mapped
                    // to a set-values location, and addresses that no longer resolve are skipped.
                    foreach (var message in (result.Messages ?? Enumerable.Empty<ReportMessage>()).Where(m => m.MessageType == ResultMessageType.CellFormulaError))
                    {
                        var currentLocation = state.SetValuesWorkbook.LocationManager.GetLocation(
                            GetLocationInfo(new CellAddress(message.Row, message.Column), state.SetValueSheetInfo, document.Name), cache);

                        var rangeAddress = LocationHelper.GetCellAddress(currentLocation);
                        if (!rangeAddress.IsEmpty)
                        {
                            errorLocations.Add(currentLocation);
                        }
                    }

                    cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    // New error cells get the error font and replace the stored error set.
                    if (errorLocations.Count > 0)
                    {
                        await ExecuteWithRetry(
                            () =>
                            {
                                // Grid formatting
                                state.GridFormatter.SetFormat(
                                    errorLocations,
                                    FormatProperty.FontStyle,
                                    state.SetValuesWorkbook.GetFormat(applicationSettings.ErrorChangesFontColor));

                                return true;
                            },
                            progressClient,
                            Strings.WaitingToUpdateProgressStatusText,
                            cancellationTokenSource.Token).ConfigureAwait(false);

                        state.SetErrorLocations(errorLocations);
                    }
                    else if (!state.ErrorSetValuesLocations.IsNullOrEmpty())
                    {
                        var staleErrorLocations = state.ErrorSetValuesLocations.ToList();
                        state.SetErrorLocations(null);

                        await ExecuteWithRetry(
                            () =>
                            {
                                state.GridFormatter.ResetFormat(staleErrorLocations, FormatProperty.FontStyle);

                                if (state.HasChanges)
                                {
                                    state.GridFormatter.SetFormat(
                                        state.PendingChangesSetValuesLocations,
                                        FormatProperty.FontStyle,
                                        state.SetValuesWorkbook.GetFormat(applicationSettings.PendingChangesFontColor));
                                }

                                return true;
                            },
                            progressClient,
                            Strings.WaitingToUpdateProgressStatusText,
                            cancellationTokenSource.Token).ConfigureAwait(false);
                    }
                }

                return new SetValuesResult(result, scope, true);
            }
            catch (Exception e) when (e.IsTypeOrAggregateOfType<OperationCanceledException>())
            {
                Logger.WriteVerbose("Set Values canceled.");

                // A cancellation before writing returns null; after writing it returns a failed
                // result with the cancellation message.
                return writeStated ? new SetValuesResult(new WriteCoordinatesResult(false), null as ReportScope, false, Strings.SetValuesSubmitValuesCancellationMessage) : null;
            }
            finally
            {
                // The progress dialog is closed on every path, including exceptions other than
                // cancellation.
                progressClient.Finish();
                cache?.Clear();
            }
        }

        /// <summary>
        /// Reports whether a cell belongs to the sheet's session and, if it does, whether it can be
        /// written and why not. Rows, columns, sheets without a session and sessions with no
        /// coordinates all return a not-found result.
        /// </summary>
        public SetValuesInfoResult GetSetValuesInfo(Identity workbookIdentity, Guid sheetId, CellAddress address)
        {
            Throw.IfNull(workbookIdentity, nameof(workbookIdentity));
            Throw.IfEmpty(sheetId, nameof(sheetId));

            if (address.IsEmpty)
            {
                throw new ArgumentException("Value can't be empty.", nameof(address));
            }

            if (address.IsRow || address.IsColumn ||
                !setValuesState.TryGetValue(workbookIdentity, out var sheetStates) ||
                !sheetStates.TryGetValue(sheetId, out var state) ||
                !state.HasCoordinates)
            {
                return new SetValuesInfoResult(false);
            }

            // if the cell location is not on a row or a column (it's not a label) then the cell location should be on the sheet so that we could
            // retrieve it from the location manager
            var location = state.SetValuesWorkbook.LocationManager.GetLocation(
                GetLocationInfo(address, state.SetValueSheetInfo, state.SetValuesWorkbook.FullName));

            if (location != null && state.TryGetCoordinateInfo(location, out var coordinateInfo))
            {
                // null coordinateInfo means that the cell is modelled as value-only
                return coordinateInfo != null
                    ? new SetValuesInfoResult(true, !coordinateInfo.IsReadOnly, coordinateInfo.ReadOnlyReason)
                    : new SetValuesInfoResult(true, true);
            }

            return new SetValuesInfoResult(false);
        }

        /// <summary>
        /// An empty sheet id returns false here, while SetValues and GetSetValuesScope throw on it.
        /// </summary>
        public bool HasPendingChanges(Identity workbookIdentity, Guid sheetId)
        {
            Throw.IfNull(workbookIdentity, nameof(workbookIdentity));

            if (sheetId.IsEmpty())
            {
                return false;
            }

            return setValuesState.TryGetValue(workbookIdentity, out var sheetStates) &&
                   sheetStates.TryGetValue(sheetId, out var state) &&
                   state.HasChanges;
        }

        /// <summary>
        /// True while any workbook has at least one active sheet, because empty workbook entries
        /// are always removed.
        /// </summary>
        public bool IsSetValuesEnabled() => setValuesState.Count > 0;

        public bool IsSetValuesEnabled(Identity workbookIdentity)
        {
            Throw.IfNull(workbookIdentity, nameof(workbookIdentity));

            return setValuesState.ContainsKey(workbookIdentity);
        }

        public bool IsSetValuesEnabled(Identity workbookIdentity, Guid sheetId)
        {
            Throw.IfNull(workbookIdentity, nameof(workbookIdentity));

            if (sheetId.IsEmpty())
            {
                return false;
            }

            return setValuesState.TryGetValue(workbookIdentity, out var sheetStates) && sheetStates?.ContainsKey(sheetId) == true;
        }

        /// <summary>
        /// Returns a view of the inner dictionary's keys, not a copy, so it reflects sheets enabled
        /// or disabled later.
        /// </summary>
        public IEnumerable<Guid> GetSetValuesSheets(Identity workbookIdentity)
        {
            Throw.IfNull(workbookIdentity, nameof(workbookIdentity));

            setValuesState.TryGetValue(workbookIdentity, out Dictionary<Guid, SetValuesState> sheetStates);

            return sheetStates?.Keys ?? Enumerable.Empty<Guid>();
        }

        /// <summary>
        /// Resolves the selected locations recorded by EnableSetValues to their current positions
        /// and builds a report scope from them. It returns null when there is no session or when
        /// the scope has neither rows nor columns.
        /// </summary>
        public ReportScope GetSetValuesScope(Identity workbookIdentity, Guid sheetId)
        {
            Throw.IfNull(workbookIdentity, nameof(workbookIdentity));
            Throw.IfEmpty(sheetId, nameof(sheetId));

            if (!setValuesState.TryGetValue(workbookIdentity, out var sheetStates) || !sheetStates.TryGetValue(sheetId, out var state))
            {
                return null;
            }

            // Looked up again by location info, so rows or columns moved since enabling are
            // reported at their new positions.
            var setValuesLocations = state.SetValuesWorkbook.LocationManager.GetLocations(state.SetValuesLocations.Select(l => l.LocationInfo));

            var reportScope = ReportScopeBuilder.CreateReportScope(setValuesLocations);
            if (!reportScope.HasRows && !reportScope.HasColumns)
            {
                return null;
            }

            return reportScope;
        }

        /// <summary>
        /// Removes all formatting when applyFormatting is false; otherwise it reapplies editable
        /// fill, error font and pending font in that order. Because the pending font is applied
        /// last, a cell that has both an error and a pending change ends up with the pending font.
        /// </summary>
        public void UpdateFormatting(Identity workbookIdentity, Guid sheetId, bool applyFormatting)
        {
            Throw.IfNull(workbookIdentity, nameof(workbookIdentity));
            Throw.IfEmpty(sheetId, nameof(sheetId));

            var state = GetState(workbookIdentity, sheetId);

            if (state == null)
            {
                return;
            }

            if (!applyFormatting)
            {
                state.GridFormatter.ResetAll();
                return;
            }

            if (state.EditableSetValuesLocations?.Any() == true)
            {
                // Set Value grid formatting
                var document = documentManager.GetDocument(state.SetValuesWorkbook.GetDocumentId());
                var report = document.GetDefinition<ReportDocumentDefinition>();
                if (report.Options.HighlightSetValuesEditableCells)
                {
                    state.GridFormatter.SetFormat(
                       state.EditableSetValuesLocations,
                       FormatProperty.FillColor,
                       state.SetValuesWorkbook.GetFormat(applicationSettings.EditableCellsFillColor));
                }
            }

            if (state.ErrorSetValuesLocations?.Any() == true)
            {
                state.GridFormatter.SetFormat(
                    state.ErrorSetValuesLocations,
                    FormatProperty.FontStyle,
                    state.SetValuesWorkbook.GetFormat(applicationSettings.ErrorChangesFontColor));
            }

            if (state.HasChanges)
            {
                state.GridFormatter.SetFormat(
                    state.PendingChangesSetValuesLocations,
                    FormatProperty.FontStyle,
                    state.SetValuesWorkbook.GetFormat(applicationSettings.PendingChangesFontColor));
            }
        }

        // Performs an action in a retry loop in case the Excel ui thread is blocked with a modal dialog. Since some user input
        // is needed to unblock the UI thread we can't really do anything but wait until the user does the unblocking.
        private async Task<T> ExecuteWithRetry<T>(
            Func<T> action,
            IProgressClient progressClient,
            string message,
            CancellationToken cancellationToken)
        {
            // The action itself runs on the UI thread. TryExecute handles retrying up to the
            // configured presentation timeout, shows the waiting message on the progress client,
            // and stops on cancellation.
            return await applicationClient.TryExecute(
                () => applicationClient.ExecuteOnUIThread(action.Invoke),
                false,
                ConfigurationInfo.Instance.PresentationTimeout,
                progressClient,
                progressClient.Status,
                message,
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a report context and a criteria provider for the workbook's data instance and
        /// checks the sheet with SetValuesMultipleTypesRule.
        /// </summary>
        private RuleResult PerformValidations(
            IWorkbookClient workbookClient,
            Document document,
            string bookName,
            ReportDocumentDefinition report,
            DocumentModel.SheetScope sheetScope)
        {
            var instanceDataAccess = instanceDataAccessProvider.GetClientInstanceDataAccess(workbookClient.Identity);

            var elementResultProvider = new ReportElementResultProvider(instanceDataAccess.GetElements());
            var selectedElements = elementResultProvider.Defaults?.Select(d => d.Id) ?? Enumerable.Empty<ReportElementIdentity>();

            var reportContext = new ReportContext(instanceDataAccess.DataInstance, elementResultProvider, selectedElements, elementResultProvider.HierarchyResult)
            {
                CriteriaProviderOptions = CriteriaProviderOptions.ExpandSelectedElements,
            };

            var criteriaProvider = new CriteriaProvider(bookName, report, workbookClient.LocationManager, instanceDataAccess.CalendarProvider, reportContext);

            // The context is updated from the sheet scope before criteria caching is enabled, and
            // the cache is cleared once the rule has run.
            reportContext.UpdateFromScope(sheetScope);
            criteriaProvider.EnableCaching(sheetScope.SheetId);

            var multiSelectRule = new SetValuesMultipleTypesRule(elementResultProvider, criteriaProvider, document.GetSheet(sheetScope.SheetId), instanceDataAccess.DataInstance);
            var result = multiSelectRule.IsValid();

            criteriaProvider.ClearCache(sheetScope.SheetId);

            return result;
        }

        /// <summary>
        /// Returns null when either the workbook or the sheet has no session.
        /// </summary>
        private SetValuesState GetState(Identity workbookIdentity, Guid sheetId)
        {
            if (setValuesState.TryGetValue(workbookIdentity, out var sheetStates) && sheetStates.TryGetValue(sheetId, out var state))
            {
                return state;
            }

            return null;
        }

        /// <summary>
        /// All set-values lookups use the set-values category, so locations built here match those
        /// created in EnableSetValues.
        /// </summary>
        private static LocationInfo GetLocationInfo(CellAddress address, SheetInfo sheetInfo, string bookName) =>
            GetLocationInfo(address, sheetInfo, bookName, LocationInfo.SetValuesCategory);

        private static LocationInfo GetLocationInfo(CellAddress address, SheetInfo sheetInfo, string bookName, LocationCategory locationCategory)
        {
            return LocationHelper.GetLocationInfo(bookName, sheetInfo, address, locationCategory);
        }

        /// <summary>
        /// Holds one sheet's session: the coordinate and selected locations, the last seen value of
        /// each editable cell, pending edited values and error cells. It also owns the sheet event
        /// subscriptions that turn edits into pending changes.
        /// </summary>
        private class SetValuesState
        {
            /// <summary>
            /// Every numeric edit is multiplied by this factor before it is stored as a pending
            /// value.
            /// </summary>
            private readonly decimal roundingFactor;
            /// <summary>
            /// Built once in the constructor and reused for every pending-change font update in
            /// HandleChanges.
            /// </summary>
            private readonly RangeFormat pendingChangesFormat;
            private readonly Action<HasPendingChangesEventArgs> hasChangesUpdatedCallback;
            /// <summary>
            /// Source of the change and calculation events and of the baseline range values.
            /// </summary>
            private readonly IWorksheetClient worksheetClient;

            public IWorkbookClient SetValuesWorkbook { get; }

            public SheetInfo SetValueSheetInfo { get; }

            /// <summary>
            /// Taken from a worksheet client looked up by sheet key in the constructor, not from
            /// the worksheetClient field.
            /// </summary>
            public IGridFormatter GridFormatter { get; set; }

            public bool HasCoordinates => setValueCoordinates?.Count > 0;

            public bool HasChanges => pendingChanges?.Count > 0;

            public IEnumerable<Location> SetValuesLocations => setValuesLocations;

            /// <summary>
            /// Throws until SetEditableLocations has run, because the dictionary is created there.
            /// </summary>
            public IEnumerable<Location> EditableSetValuesLocations => editableLocations.Keys;

            /// <summary>
            /// Null until the first SetValues call that reports error cells, and set back to null
            /// when stale errors are cleared.
            /// </summary>
            public IEnumerable<Location> ErrorSetValuesLocations { get; private set; }

            /// <summary>
            /// A live view of the pending keys; SetValues passes it straight to the formatter.
            /// </summary>
            public IEnumerable<Location> PendingChangesSetValuesLocations => pendingChanges.Keys;

            /// <summary>
            /// Selected locations from EnableSetValues, kept separate from the coordinate cells.
            /// </summary>
            private readonly List<Location> setValuesLocations = new List<Location>();
            /// <summary>
            /// A null value means the cell has no coordinate info; GetSetValuesInfo reports such
            /// cells as writable.
            /// </summary>
            private readonly Dictionary<Location, CoordinateInfo> setValueCoordinates = new Dictionary<Location, CoordinateInfo>();
            /// <summary>
            /// Maps each edited location to the value that will be written, already scaled when
            /// numeric.
            /// </summary>
            private readonly Dictionary<Location, object> pendingChanges = new Dictionary<Location, object>();
            /// <summary>
            /// Last value seen for each editable location. It starts as the baseline from
            /// SetEditableLocations and is updated by HandleChanges, including to error values.
            /// </summary>
            private Dictionary<Location, RangeValue> editableLocations;

            public SetValuesState(
                SheetInfo setValueSheetInfo,
                IWorkbookClient setValuesWorkbook,
                IWorksheetClient setValuesWorksheet,
                decimal roundingFactor,
                System.Drawing.Color pendingChangesFontColor,
                Action<HasPendingChangesEventArgs> hasChangesUpdatedCallback)
            {
                this.SetValueSheetInfo = setValueSheetInfo;
                this.SetValuesWorkbook = setValuesWorkbook;
                this.roundingFactor = roundingFactor;
                this.pendingChangesFormat = this.SetValuesWorkbook.GetFormat(pendingChangesFontColor);
                this.hasChangesUpdatedCallback = hasChangesUpdatedCallback;
                this.worksheetClient = setValuesWorksheet;
                this.GridFormatter = SetValuesWorkbook.GetWorksheetClient(setValueSheetInfo.SheetKey).GridFormatter;
            }

            /// <summary>
            /// Both events go to the same handler, so a calculation is handled like an edit.
            /// Calling this twice would subscribe the handlers twice.
            /// </summary>
            public void StartTrackingEdits()
            {
                worksheetClient.SheetChanged += OnSheetChanged;
                worksheetClient.SheetCalculated += OnSheetCalculated;
            }

            public void StopTrackingEdits()
            {
                worksheetClient.SheetChanged -= OnSheetChanged;
                worksheetClient.SheetCalculated -= OnSheetCalculated;
            }

            public void AddLocation(Location location)
            {
                setValuesLocations.Add(location);
            }

            /// <summary>
            /// Dictionary.Add throws if the same location is added twice.
            /// </summary>
            public void AddCoordinate(Location location, CoordinateInfo coordinateInfo)
            {
                setValueCoordinates.Add(location, coordinateInfo);
            }

            public bool TryGetCoordinateInfo(Location location, out CoordinateInfo coordinateInfo)
            {
                return setValueCoordinates.TryGetValue(location, out coordinateInfo);
            }

            /// <summary>
            /// Deferred iterator: yields pending values whose locations still resolve to a cell,
            /// optionally skipping stored error cells. After full enumeration it removes changes
            /// that didn't resolve. For example, pending A=5 and B=7 with B's cell gone yields only
            /// A and removes B; one change remains, so no callback is raised.
            /// </summary>
            public IEnumerable<CellValueItem> GetValues(bool excludeErrors, ILocationCache cache)
            {
                IEnumerable<KeyValuePair<Location, object>> changes = pendingChanges;

                if (excludeErrors && !ErrorSetValuesLocations.IsNullOrEmpty())
                {
                    var errorLocationSet = new HashSet<Location>(ErrorSetValuesLocations);
                    changes = changes.Where(p => !errorLocationSet.Contains(p.Key));
                }

                var invalidChanges = new List<Location>();
                foreach (var change in changes)
                {
                    var location = SetValuesWorkbook.LocationManager.GetLocation(change.Key.LocationInfo, cache);
                    var address = LocationHelper.GetCellAddress(location);

                    if (address.IsEmpty)
                    {
                        invalidChanges.Add(change.Key);
                        continue;
                    }

                    yield return new CellValueItem(address, new CellValue<object>(change.Value));
                }

                // Read after the loop but before the removals, so the callback fires only when
                // this call is what emptied the pending changes.
                var hadChanges = pendingChanges.Count > 0;

                foreach (var change in invalidChanges)
                {
                    pendingChanges.Remove(change);
                }

                if (hadChanges && pendingChanges.Count == 0)
                {
                    hasChangesUpdatedCallback(new HasPendingChangesEventArgs
                        (SetValuesWorkbook.Identity, SetValueSheetInfo.SheetKey, true, false));
                }
            }

            public void SetErrorLocations(IEnumerable<Location> locations)
            {
                ErrorSetValuesLocations = locations;
            }

            /// <summary>
            /// Keys the locations by cell address (ToDictionary throws on duplicate addresses),
            /// reads their current values in one range call, and stores each value under the
            /// matching location. Values whose address matches no location are dropped.
            /// </summary>
            public void SetEditableLocations(IEnumerable<Location> locations)
            {
                var locationList = locations.ToDictionary(l => LocationHelper.GetCellAddress(l));
                var rangeClient = worksheetClient.GetRangeClient(locations);

                editableLocations = new Dictionary<Location, RangeValue>(locationList.Count);
                foreach (var rangeValue in rangeClient.GetValues())
                {
                    if (locationList.TryGetValue(LocationHelper.GetCellAddress(rangeValue.LocationInfo), out var location))
                    {
                        editableLocations[location] = rangeValue;
                    }
                }
            }

            /// <summary>
            /// Does nothing when there is nothing pending. Otherwise it resets the font on pending
            /// cells, clears them, and reports a change from having changes to having none.
            /// </summary>
            public void ClearChanges()
            {
                if (pendingChanges.Count == 0)
                {
                    return;
                }

                GridFormatter.ResetFormat(pendingChanges.Keys, FormatProperty.FontStyle);

                pendingChanges.Clear();
                hasChangesUpdatedCallback(new HasPendingChangesEventArgs
                    (SetValuesWorkbook.Identity, SetValueSheetInfo.SheetKey, true, false));
            }

            public void CleanUp()
            {
                ClearChanges();
                StopTrackingEdits();
            }

            /// <summary>
            /// Recalculation is handled like an edit, so value changes that come from formulas are
            /// also picked up.
            /// </summary>
            private void OnSheetCalculated(object sender, WorksheetChangedEventArgs e)
            {
                HandleChanges(e.ChangedRange);
            }

            private void OnSheetChanged(object sender, WorksheetChangedEventArgs e)
            {
                HandleChanges(e.ChangedRange);
            }

            /// <summary>
            /// Compares the changed range's values for editable cells against their last seen
            /// values. A differing value becomes a pending change with the pending font; an error
            /// value drops the pending change and resets the font. The callback is raised only when
            /// the pending count changes.
            /// </summary>
            private void HandleChanges(IRangeClient changedRange)
            {
                var previousChanges = pendingChanges.Count;
                var bookName = SetValuesWorkbook.FullName;
                var locationManager = SetValuesWorkbook.LocationManager;

                var cache = locationManager.CreateCache();

                // Editable locations that no longer resolve to a cell, for example after deletion,
                // are left out of the read.
                var locations = locationManager.GetLocations(editableLocations.Keys.Select(l => l.LocationInfo), cache)
                                               .Where(l => !LocationHelper.GetCellAddress(l).IsEmpty);

                if (locations.IsNullOrEmpty())
                {
                    return;
                }

                var changedLocations = changedRange.GetValues(locations);
                var locationsToFormat = new List<Location>();
                var locationsToReset = new List<Location>();

                foreach (var item in changedLocations)
                {
                    var address = LocationHelper.GetCellAddress(item.LocationInfo);
                    if (address.IsEmpty || address.IsRow || address.IsColumn)
                    {
                        // ignore labels
                        continue;
                    }

                    // The address is rebuilt into a set-values location info and resolved, so the
                    // Location object found matches the keys of editableLocations and
                    // pendingChanges.
                    var cellLocationInfo = SetValuesService.GetLocationInfo(LocationHelper.GetCellAddress(item.LocationInfo), SetValueSheetInfo, bookName);
                    var currentLocation = locationManager.GetLocation(cellLocationInfo, cache);

                    if (LocationHelper.GetCellAddress(currentLocation).IsEmpty)
                    {
                        // ignore invalid cells
                        continue;
                    }

                    // An unchanged value is skipped, so a recalculation that leaves 5 as 5 adds no
                    // pending change.
                    if (editableLocations.TryGetValue(currentLocation, out var rangeValue) && Equals(rangeValue.Value, item.Value))
                    {
                        continue;
                    }

                    // The last seen value is updated before the error check, so an error followed
                    // by the same error is skipped next time.
                    editableLocations[currentLocation] = item;

                    if (item.IsError)
                    {
                        locationsToReset.Add(currentLocation);
                        pendingChanges.Remove(currentLocation);
                        continue;
                    }

                    locationsToFormat.Add(currentLocation);
                    // Numeric values, including strings that parse as numbers, are stored as
                    // doubles times the rounding factor. For example, with a factor of 1000 an
                    // entry of 2.5 is stored as 2500; other values are stored unchanged.
                    pendingChanges[currentLocation] = TryGetNumericValue(item.Value, out double? number) ? number * (double?)roundingFactor : item.Value;
                }

                cache.Clear();

                if (locationsToFormat.Count > 0)
                {
                    GridFormatter.SetFormat(locationsToFormat, FormatProperty.FontStyle, pendingChangesFormat);
                }

                if (locationsToReset.Count > 0)
                {
                    GridFormatter.ResetFormat(locationsToReset, FormatProperty.FontStyle);
                }

                // Carries the before and after state; for example, going from 0 to 1 pending
                // changes raises (had: false, has: true).
                if (pendingChanges.Count != previousChanges)
                {
                    hasChangesUpdatedCallback(
                        new HasPendingChangesEventArgs(
                            SetValuesWorkbook.Identity, SetValueSheetInfo.SheetKey, previousChanges > 0, pendingChanges.Count > 0));
                }
            }

            /// <summary>
            /// Accepts int, long, double, decimal, and strings that parse with NumberStyles.Any
            /// under the invariant culture, so "1,234.5" gives 1234.5. Any other type, or a string
            /// that doesn't parse, returns false with a null value.
            /// </summary>
            private static bool TryGetNumericValue(object value, out double? doubleValue)
            {
                doubleValue = default;

                if (value == null)
                {
                    return false;
                }

                switch (value)
                {
                    case int i:
                        {
                            doubleValue = i;
                            return true;
                        }
                    case long l:
                        {
                            doubleValue = l;
                            return true;
                        }
                    case double d:
                        {
                            doubleValue = d;
                            return true;
                        }
                    case decimal dd:
                        {
                            doubleValue = (double)dd;
                            return true;
                        }
                    case string s:
                        {
                            if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var d))
                            {
                                doubleValue = d;
                                return true;
                            }
                        }

                        break;
                }

                return false;
            }
        }
    }
}
