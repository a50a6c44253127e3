/*
 * Decides whether a workbook's report has groups that can be updated, and runs that update either
 * across a report scope or for a single group. Both update paths look up the document by workbook
 * id, build an UpdateReportGroupsAction from the data session's DataInstance and a
 * ReportElementResultProvider, refresh location caches, then execute the action. When execution
 * succeeds, added locations are handed to the data session and the updated sheets are reported
 * through the base class as modified. Location caches are cleared in a finally block after
 * execution, and timing start and completion events bracket the work. Added and removed locations
 * are converted to cell addresses and folded into the returned scope.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// A service that manages updating the groups in the report.
    /// </summary>
    public class UpdateReportGroupsService : ReportGroupsService, IUpdateReportGroupsService
    {
        /// <summary>
        /// Supplies the DataInstance and the result provider for every action, and is told about
        /// added locations after a successful update.
        /// </summary>
        private readonly DataSession dataSession;
        /// <summary>
        /// Passed unchanged into every UpdateReportGroupsAction this service builds.
        /// </summary>
        private readonly ISpreadsheetApplicationClient applicationClient;
        /// <summary>
        /// Only the four-argument constructor assigns this field; after the three-argument
        /// constructor it stays null and UpdateGroups and UpdateGroup use a service over the
        /// workbook's locations instead.
        /// </summary>
        private readonly IUpdateLocationsService updateLocationService;

        /// <summary>
        /// Initializes an instance of the <see cref="UpdateReportGroupsService"/> class.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="dataSession">The data session.</param>
        /// <param name="applicationClient">The spreadsheet application client.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <para><paramref name="dataSession"/> is <see langword="null"/>.</para>
        /// <para>-or-</para>
        /// <para><paramref name="applicationClient"/> is <see langword="null"/>.</para>
        /// </exception>
        public UpdateReportGroupsService(
            DocumentManager documentManager,
            DataSession dataSession,
            ISpreadsheetApplicationClient applicationClient)
            : base(documentManager)
        {
            this.dataSession = dataSession ?? throw new ArgumentNullException("dataSession");
            this.applicationClient = applicationClient ?? throw new ArgumentNullException("applicationClient");
        }

        /// <summary>
        /// Initializes an instance of the <see cref="UpdateReportGroupsService"/> class.
        /// </summary>
        /// <param name="documentManager">The <see cref="DocumentManager"/></param>
        /// <param name="dataSession">The <see cref="DataSession"/></param>
        /// <param name="applicationClient">The spreadsheet <see cref="ISpreadsheetApplicationClient"/></param>
        /// <param name="updateLocationsService">The <see cref="IUpdateLocationsService"/> used to update locations.</param>
        public UpdateReportGroupsService(
            DocumentManager documentManager,
            DataSession dataSession,
            ISpreadsheetApplicationClient applicationClient,
            IUpdateLocationsService updateLocationsService)
            : this(documentManager, dataSession, applicationClient)
        {
            // Chaining to the three-argument constructor runs its null checks first, so this check
            // is reached only after dataSession and applicationClient have passed.
            updateLocationService = updateLocationsService ?? throw new ArgumentNullException("updateLocationsService");
        }

        /// <inheritdoc />
        public bool CanUpdateGroups(IWorkbookClient workbookClient)
        {
            // Uses a freshly constructed ReportScope, so the answer depends on that scope's
            // default IsAllSheets, SheetIds and IsPartialScope values.
            return this.CanUpdateGroups(workbookClient, new ReportScope());
        }

        /// <inheritdoc />
        public bool CanUpdateGroups(IWorkbookClient workbookClient, ReportScope reportScope)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            if (reportScope == null)
            {
                throw new ArgumentNullException("reportScope");
            }

            Document document = this.DocumentManager.GetDocument(workbookClient.GetDocumentId());
            // A missing document or a missing report definition both give false here, so no
            // exception comes from a null document.
            bool documentHasGroups = document?.GetDefinition<ReportDocumentDefinition>()?.HasGroups == true;
            // A null SheetIds counts as zero sheets.
            int numberOfSheets = reportScope.SheetIds?.Count() ?? 0;
            // Example: IsAllSheets false with three sheets and IsPartialScope true gives
            // guiSelected false. The result is then false, because the count is not one. With one
            // sheet the same partial scope still returns true through the numberOfSheets == 1
            // branch.
            bool guiSelected = (reportScope.IsAllSheets || numberOfSheets > 1) && !reportScope.IsPartialScope;
            return documentHasGroups && (guiSelected || numberOfSheets == 1);
        }

        /// <inheritdoc />
        public bool ContainsGroups(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            Document document = this.DocumentManager.GetDocument(workbookClient.GetDocumentId());

            // Requires both the document-level group flag and at least one sheet in the document.
            return document?.GetDefinition<ReportDocumentDefinition>()?.HasGroups == true && document.Sheets.Count > 0;
        }

        /// <inheritdoc />
        public bool ContainsGroups(IWorkbookClient workbookClient, IEnumerable<Guid> sheetIds)
        {
            Throw.IfNull(workbookClient, "workbookClient");
            Throw.IfNullOrEmpty(sheetIds, "sheetIds");

            Document document = this.DocumentManager.GetDocument(workbookClient.GetDocumentId());

            if (document?.GetDefinition<ReportDocumentDefinition>()?.HasGroups != true || document.Sheets.Count <= 0)
            {
                return false;
            }

            // The set is built lazily, so sheetIds is enumerated only if at least one reporting
            // worksheet exists. It is enumerated once, however many worksheets are checked.
            Lazy<HashSet<Guid>> sheetIdIndex = new Lazy<HashSet<Guid>>(() => new HashSet<Guid>(sheetIds));
            // Only worksheets flagged as reporting sheets are checked; ids in sheetIds that match
            // no such worksheet are ignored.
            foreach (IWorksheetClient worksheet in workbookClient.WorksheetClients.Where(c => c.IsReportingSheet))
            {
                Guid sheetId = worksheet.GetSheetId();
                if (sheetIdIndex.Value.Contains(sheetId))
                {
                    Sheet sheet = document.GetSheet(sheetId);
                    // A sheet id not found in the document yields null and is skipped. The first
                    // matching sheet whose own definition has groups ends the search with true.
                    if (sheet?.GetDefinition<ReportSheetDefinition>()?.HasGroups == true)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <inheritdoc />
        public UpdateGroupsResult UpdateGroups(IWorkbookClient workbookClient)
        {
            return this.UpdateGroups(workbookClient, new ReportScope());
        }

        /// <inheritdoc />
        public UpdateGroupsResult UpdateGroups(IWorkbookClient workbookClient, ReportScope reportScope)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            if (reportScope == null)
            {
                throw new ArgumentNullException("reportScope");
            }

            bool isColumnsDefined = reportScope.Columns?.Any() ?? false;
            bool isRowsDefined = reportScope.Rows?.Any() ?? false;
            // When SheetIds is null, the lifted comparison null > 1 is false, so a null list never
            // triggers the multi-sheet check.
            bool sheetCountIsLargerThanOne = reportScope.SheetIds?.Count() > 1;
            // Example: two SheetIds plus any Rows or Columns throws. One sheet with rows defined
            // is allowed.
            if ((sheetCountIsLargerThanOne && (isRowsDefined || isColumnsDefined)))
            {
                throw new ArgumentException("Update groups cannot update multiple sheets if rows or columns are defined in the report scope.");
            }

            Document document = this.DocumentManager.GetDocument(workbookClient.GetDocumentId());
            if (document == null)
            {
                // With no document, the caller's scope comes back unchanged with no messages and
                // no timings, and no timing events are logged.
                return new UpdateGroupsResult(reportScope, Enumerable.Empty<ReportMessage>(), Enumerable.Empty<KeyValuePair<Guid, long>>());
            }

            var documentName = workbookClient.FullName;

            UpdateReportGroupsAction action;
            // Holds the milliseconds spent refreshing each sheet's location cache; these are later
            // summed per sheet with the action's own times.
            List<KeyValuePair<Guid, long>> locationRefreshTimes = new List<KeyValuePair<Guid, long>>();
            try
            {
                // The matching EventCompleted sits in the outer finally, so completion is logged
                // even when group lookup, cache refresh or execution throws.
                TimingEventSource.Log.EventStarted(EventType.UpdateGroups, documentName);

                IEnumerable<ReportGroupInfo> groupInfos = ReportGroupInfo.GetReportGroupInfos(document, documentName, reportScope, workbookClient.LocationManager);

                action = new UpdateReportGroupsAction(
                    document,
                    this.applicationClient,
                    workbookClient,
                    this.dataSession.DataInstance,
                    new ReportElementResultProvider(this.dataSession),
                    groupInfos);

                LocationCacheCollection cacheRefreshTimes = new LocationCacheCollection();
                var stopwatch = new Stopwatch();
                // Every sheet in the document is refreshed, not only the sheets in the scope.
                foreach (Sheet sheet in document.Sheets)
                {
                    stopwatch.Restart();
                    // Without an injected service, a new UpdateLocationsService is constructed for
                    // each sheet. The stopwatch covers only this refresh and the AddCache call.
                    ILocationCache locationCache = (this.updateLocationService ?? new UpdateLocationsService(workbookClient.LocationManager, this.DocumentManager, document)).UpdateAndGetLocationCache(documentName, sheet, true);
                    // The caches collected here stay alive while the action executes and are
                    // cleared in the inner finally, whether Execute succeeds, fails or throws.
                    cacheRefreshTimes.AddCache(sheet.Id, locationCache);
                    stopwatch.Stop();

                    locationRefreshTimes.Add(new KeyValuePair<Guid, long>(sheet.Id, stopwatch.ElapsedMilliseconds));
                }

                try
                {
                    // Only a Success result notifies the data session and reports modified sheets.
                    // Any other result still flows into the scope update below.
                    if (action.Execute() == OfficeConnect.Common.ActionResult.Success)
                    {
                        // Tell data session to watch for any added/removed locations.
                        ReportGroupsService.HandleAddedLocations(this.dataSession, workbookClient, document, action.Results);
                        HandleUpdatedSheets(document, action.UpdatedSheets, ReportGroupChangeType.Modified);
                    }
                }
                finally
                {
                    cacheRefreshTimes.Clear();
                }
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.UpdateGroups, documentName);
            }

            // These projections are deferred, so the conversion to cell addresses runs when
            // UpdateScope enumerates them.
            IEnumerable<CellAddress> locationsAdded = action.LocationsAdded.Select(LocationHelper.GetCellAddress);
            IEnumerable<CellAddress> locationsRemoved = action.LocationsRemoved.Select(LocationHelper.GetCellAddress);

            // Some sheets were not updated due to limitations like the maximum number of groups we can save in the extended properties.
            // Add messages to the results that inform the user which sheets were not updated.
            IEnumerable<ReportMessage> resultMessages = action.SheetsNotUpdatedDueToLimitations.Select(s => new ReportMessage(Strings.CantUpdateAllGroupsOnSheet, ResultMessageType.Warning, s.Id));

            ReportScope newScope = ReportScopeHelper.UpdateScope(reportScope, locationsAdded, locationsRemoved);
            // Times are grouped by sheet id and summed. Example: a 40 ms cache refresh for sheet A
            // plus an action entry of 15 ms for A yields one pair (A, 55).
            return new UpdateGroupsResult(newScope, resultMessages, locationRefreshTimes.Concat(action.UpdateGroupActionTimes)
                .GroupBy(x => x.Key).Select(x => new KeyValuePair<Guid, long>(x.Key, x.Sum(y => y.Value))));
        }

        /// <inheritdoc />
        public ReportScope UpdateGroup(IWorkbookClient workbookClient, ReportGroupInfo reportGroupInfo)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            if (reportGroupInfo == null)
            {
                throw new ArgumentNullException("reportGroupInfo");
            }

            // Unlike UpdateGroups, there is no early return when the document lookup gives null.
            Document document = this.DocumentManager.GetDocument(workbookClient.GetDocumentId());

            var documentName = workbookClient.FullName;

            UpdateReportGroupsAction action;
            try
            {
                TimingEventSource.Log.EventStarted(EventType.UpdateGroups, documentName);

                action = new UpdateReportGroupsAction(
                    document,
                    this.applicationClient,
                    workbookClient,
                    this.dataSession.DataInstance,
                    new ReportElementResultProvider(this.dataSession),
                    new[] { reportGroupInfo });

                // Caches for the whole document are refreshed in one call, and no per-sheet timing
                // is recorded on this path.
                LocationCacheCollection cacheRefreshTimes = (this.updateLocationService ?? new UpdateLocationsService(workbookClient.LocationManager, this.DocumentManager, document)).UpdateAndGetLocationCaches(documentName, true);

                try
                {
                    if (action.Execute() == OfficeConnect.Common.ActionResult.Success)
                    {
                        // Tell data session to watch for any added/removed locations.
                        ReportGroupsService.HandleAddedLocations(this.dataSession, workbookClient, document, action.Results);
                        // Same success handling as in UpdateGroups, limited to the sheets this
                        // single-group action changed.
                        HandleUpdatedSheets(document, action.UpdatedSheets, ReportGroupChangeType.Modified);
                    }
                }
                finally
                {
                    cacheRefreshTimes.Clear();
                }
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.UpdateGroups, documentName);
            }

            IEnumerable<CellAddress> locationsAdded = action.LocationsAdded.Select(l => LocationHelper.GetCellAddress(l));
            IEnumerable<CellAddress> locationsRemoved = action.LocationsRemoved.Select(l => LocationHelper.GetCellAddress(l));

            // The returned scope starts from the group's own sheet alone, then receives the added
            // and removed addresses.
            ReportScope updateScope = new ReportScope(new[] { reportGroupInfo.Sheet.Id });
            return ReportScopeHelper.UpdateScope(updateScope, locationsAdded, locationsRemoved);
        }
    }
}
