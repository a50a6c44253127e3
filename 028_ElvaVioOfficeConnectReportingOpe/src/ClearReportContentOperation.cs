/*
 * Clears report definitions from the worksheet cells named by a set of locations. ClearAsync finds
 * the workbook's document and collects the report groups and sheet hierarchy that the locations
 * touch. If there are any, it asks the user to confirm breaking them, then refreshes locations and
 * hands off to PerformActions. PerformActions narrows the input to the report parts on one sheet
 * and runs the removal actions. It then clears cell content only where parts were actually
 * removed. Clear is a blocking wrapper around ClearAsync.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Operation for clearing the report definition within a range of cells
    /// </summary>
    public class ClearReportContentOperation
    {
        private readonly ISpreadsheetApplicationClientAsync applicationClient;
        private readonly IWorkbookClientAsync workbookClient;
        private readonly DocumentManager documentManager;
        private readonly IUpdateLocationsService updateLocationsService;

        /// <summary>
        /// Initializes an instance of ClearReportContentOperation  
        /// </summary>
        /// <param name="applicationClient">Application Client</param>
        /// <param name="workbookClient">Workbook Client</param>
        /// <param name="documentManager">Document Manager</param>
        /// <param name="updateLocationsService">Service for update locations if worksheet was renamed</param>
        /// <exception cref="ArgumentException">Throws if a parameter is null</exception>
        public ClearReportContentOperation(ISpreadsheetApplicationClientAsync applicationClient, IWorkbookClientAsync workbookClient, DocumentManager documentManager, IUpdateLocationsService updateLocationsService)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.updateLocationsService = updateLocationsService ?? throw new ArgumentNullException(nameof(updateLocationsService));
        }

        /// <summary>
        /// Clears the report definition within the range
        /// </summary>
        /// <param name="locations">The locations to clear</param>
        /// <returns>Information on any problems encountered while clearing the locations</returns>
        public IEnumerable<ReportMessage> Clear(IEnumerable<ILocationInfo> locations)
        {
            // Blocks the calling thread until ClearAsync finishes; GetAwaiter().GetResult()
            // rethrows the original exception rather than an AggregateException.
            return ClearAsync(locations).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Clears the report definition within the range
        /// </summary>
        /// <param name="locations">The locations to clear</param>
        /// <returns>Information on any problems encountered while clearing the locations</returns>
        public async Task<IEnumerable<ReportMessage>> ClearAsync(IEnumerable<ILocationInfo> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            // An empty input returns before any workbook call or timing event. The sequence is
            // enumerated several times here and later (Any, First, and passed on), so a lazily
            // computed sequence is re-evaluated each time.
            if (!locations.Any())
            {
                return Array.Empty<ReportMessage>();
            }

            var bookName = await workbookClient.GetNameAsync().ConfigureAwait(false);

            var documentId = await workbookClient.GetDocumentIdAsync().ConfigureAwait(false);

            // From here on, the finally block emits EventCompleted on every exit: the
            // missing-document return, a cancelled dialog, normal completion and exceptions.
            try
            {
                TimingEventSource.Log.EventStarted(EventType.ClearReportDefinition, bookName);
                // If no document is registered under the workbook's id, there is nothing to clear
                // and the result is empty.
                if (!documentManager.TryGet(documentId, out var document) || document == default)
                {
                    return Array.Empty<ReportMessage>();
                }

                // Keyed by group id, so a group found through several locations is kept once; a
                // later entry with the same id replaces the earlier one.
                Dictionary<Guid, ReportGroupInfo> reportGroupInfoDictionary = new Dictionary<Guid, ReportGroupInfo>();
                // These resolved locations drive only the group and hierarchy checks; the caller's
                // original locations are what PerformActions receives.
                var actualLocations = await workbookClient.LocationManagerAsync.GetLocationsAsync(locations).ConfigureAwait(false);

                if (document.HasReportGroups())
                {
                    var reportGroupInfos = ReportGroupInfo.GetReportGroupInfos(document, actualLocations);

                    foreach (var reportGroupInfo in reportGroupInfos)
                    {
                        if (reportGroupInfo?.Group != null)
                        {
                            reportGroupInfoDictionary[reportGroupInfo.Group.Id] = reportGroupInfo;
                        }
                    }
                }

                var breakGroupsAndHierarchies = false;
                // Only the first location's sheet is looked up. The hierarchy check and all later
                // removal work therefore apply to that one sheet.
                var sheetInfo = LocationHelper.GetSheetInfo(locations.First());
                var sheet = await document.GetSheetAsync(sheetInfo.SheetKey).ConfigureAwait(false);
                // The sheet may be null, in which case the definition is null too; PerformActions
                // returns early for a null sheet.
                var sheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();
                var containsSheetHierarchy = ReportHierarchyService.ContainsSheetHierarchy(sheetDefinition, actualLocations);
                var containsGroups = reportGroupInfoDictionary.Count > 0;
                // For example, if the selection covers a report group, the user gets an OK/Cancel
                // prompt. Cancel returns an empty result with nothing changed, while OK makes
                // PerformActions also remove groups and hierarchies.
                if (containsSheetHierarchy || containsGroups)
                {
                    var result = await workbookClient.DialogClient.GetOkCancelInputAsync(Strings.RemoveGroupsAndHierarchiesMessage).ConfigureAwait(false);
                    if (result)
                    {
                        breakGroupsAndHierarchies = true;
                    }
                    else
                    {
                        return Array.Empty<ReportMessage>();
                    }
                }

                // Runs only after the user has confirmed or no prompt was needed, so a cancelled
                // prompt leaves stored locations untouched.
                await updateLocationsService.UpdateAsync(bookName, false).ConfigureAwait(false);
                return await this.PerformActions(bookName, sheet, locations, document, breakGroupsAndHierarchies, reportGroupInfoDictionary.Values).ConfigureAwait(false);
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.ClearReportDefinition, bookName);
            }
        }

        private async Task<IEnumerable<ReportMessage>> PerformActions(
            string bookName,
            Sheet sheet,
            IEnumerable<ILocationInfo> locations,
            Document document,
            bool breakGroupsAndHierarchies,
            IEnumerable<ReportGroupInfo> reportGroupInfos)
        {
            // One empty result serves every early return below and is replaced only if cell
            // content is cleared.
            IEnumerable<ReportMessage> reportMessages = Array.Empty<ReportMessage>();
            // A worksheet without a registered sheet has no report parts to remove.
            if (sheet == null)
            {
                return reportMessages;
            }

            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            if (sheetDefinition == null)
            {
                return reportMessages;
            }

            // Keeps only the input locations that intersect report parts defined on this sheet; if
            // none intersect, nothing is removed.
            var intersectingLocations = sheetDefinition.GetIntersectingLocations(locations, bookName, sheet.Id, false);
            if (intersectingLocations.IsNullOrEmpty())
            {
                return reportMessages;
            }

            var loadedLocations = await workbookClient.LocationManagerAsync.GetLocationsAsync(intersectingLocations).ConfigureAwait(false);
            // The parts action is built in both branches because its RemovedContentLocations is
            // read after either branch runs.
            var removeReportPartsAction = new RemoveReportPartsAction(documentManager, document, workbookClient.LocationManagerAsync, loadedLocations);
            if (breakGroupsAndHierarchies)
            {
                var removeGroupsAction = new RemoveReportGroupsAction(documentManager, document, reportGroupInfos);
                // ClearDesignElementsAction wraps part removal and group removal so that both run
                // in one execution.
                var clearAction = new ClearDesignElementsAction(removeReportPartsAction, removeGroupsAction);
                var removeHierarchiesAction = new RemoveHierarchyAction(documentManager, document, sheet, loadedLocations);

                // Hierarchies are removed synchronously before the combined part-and-group removal
                // runs.
                removeHierarchiesAction.Execute();

                await clearAction.ExecuteAsync().ConfigureAwait(false);
            }
            else
            {
                await removeReportPartsAction.ExecuteAsync().ConfigureAwait(false);
            }

            // Cell content is cleared only for locations whose report parts were removed; any
            // messages from that step become the result.
            if (!removeReportPartsAction.RemovedContentLocations.IsNullOrEmpty())
            {
                reportMessages = await ClearContentHelper.ClearContentAsync(applicationClient, workbookClient, document, removeReportPartsAction.RemovedContentLocations, documentManager).ConfigureAwait(false);
            }

            return reportMessages;
        }
    }
}
