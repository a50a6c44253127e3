/*
 * Copies or cuts report definition content from the selected spreadsheet cells onto a typed
 * clipboard. The public entry points read the selected locations, sort them by cell address and
 * check them against a fixed, ordered list of business rules before any other work. A valid
 * selection is stored as one CopyDefinitionInfo holding per-cell criteria or label content plus
 * the range width and height. For a cut, the service then asks the user before breaking report
 * groups or hierarchies in the selection, runs the remove actions, and clears cell content only
 * after the cut action completes.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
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

    /// <summary>
    /// Service class for business logic for Copy Definition.
    /// </summary>
    public class CopyDefinitionService : ICopyDefinitionService
    {
        private readonly ApplicationSession applicationSession;
        private readonly DocumentManager documentManager;

        private readonly ISpreadsheetApplicationClient applicationClient;
        /// <summary>
        /// Holds at most the last CopyDefinitionInfo set here; it is cleared before each new set
        /// and again when the user declines a cut.
        /// </summary>
        private readonly IClipboardClient<CopyDefinitionInfo> clipboardClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyDefinitionService" /> class.
        /// </summary>
        /// <param name="applicationClient">spreadsheet application client</param>
        /// <param name="applicationSession">workbook session</param>
        /// <param name="clipboardClient">clipboardClient</param>
        public CopyDefinitionService(ISpreadsheetApplicationClient applicationClient, ApplicationSession applicationSession, IClipboardClient<CopyDefinitionInfo> clipboardClient)
        {
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.clipboardClient = clipboardClient ?? throw new ArgumentNullException(nameof(clipboardClient));

            // Read after the null check on the session, so a missing session raises
            // ArgumentNullException instead of failing here.
            this.documentManager = this.applicationSession.DocumentManager;
        }

        /// <summary>
        /// Copy Definition.
        /// </summary>
        public void Copy()
        {
            this.Copy(false);
        }

        /// <summary>
        /// Cut Definition.
        /// </summary>
        public void Cut()
        {
            this.Copy(true);
        }

        /// <summary>
        /// Handles copy of a report.
        /// </summary>
        /// <param name="isCutOperation">If true, will cut the selected content otherwise copy.</param>
        public void Copy(bool isCutOperation)
        {
            // Tags the timing events so cut and copy are measured as separate operations.
            var eventType = isCutOperation ? EventType.ReportDefinitionCut : EventType.ReportDefinitionCopy;

            // The finally block logs EventCompleted even when the selection lookup or the copy
            // throws, so every started event is closed.
            try
            {
                TimingEventSource.Log.EventStarted(eventType, string.Empty);

                TimingEventSource.Log.SubEventStarted(eventType, EventType.SpreadsheetApplicationClientGetSelectedLocations, string.Empty);

                ILocationProvider locationProvider = this.applicationClient.LocationProvider;
                IEnumerable<ILocationInfo> locations = locationProvider.GetSelectedLocations();
                // Sorting gives a fixed order: GetWidthAndHeight treats the first and last entries
                // as the range corners, and GetReportPartContents pairs entries by position.
                locations = locations.OrderBy(LocationHelper.GetCellAddress);

                TimingEventSource.Log.SubEventCompleted(eventType, EventType.SpreadsheetApplicationClientGetSelectedLocations, string.Empty);

                this.Copy(locations, isCutOperation);
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(eventType, string.Empty);
            }
        }

        /// <summary>
        /// Returns silently on an invalid selection or an untracked workbook; callers that need the
        /// rule's error message use Validate instead.
        /// </summary>
        internal void Copy(IEnumerable<ILocationInfo> locations, bool isCutOperation)
        {
            if (!this.CanCopy(locations, isCutOperation))
            {
                return;
            }

            IWorkbookClient workbookClient = this.applicationClient.GetActiveWorkbookClient();

            var document = this.documentManager.GetDocument(workbookClient);
            // A null document means the active workbook has no document model, so nothing is
            // copied and the clipboard is untouched.
            if (document == null)
            {
                return;
            }

            // The clipboard is filled before the cut-specific work, which is why a declined cut
            // below has to clear it again.
            this.SetupClipBoard(locations, document, workbookClient, isCutOperation);

            if (isCutOperation)
            {
                bool isBreak = false;

                // Converted once and reused for the group lookup, the hierarchy check and the
                // remove actions.
                IEnumerable<Location> selectedLocations = workbookClient.LocationManager.GetLocations(locations);
                // Keyed by group id so a group touched by several selected cells is removed only
                // once; a later info for the same id replaces the earlier one.
                var groups = new Dictionary<System.Guid, ReportGroupInfo>();
                if (document.HasReportGroups())
                {
                    IEnumerable<ReportGroupInfo> reportGroups = ReportGroupInfo.GetReportGroupInfos(document, selectedLocations);
                    foreach (var reportGroup in reportGroups)
                    {
                        // Infos that are null or carry no group are skipped.
                        if (reportGroup?.Group != null)
                        {
                            groups[reportGroup.Group.Id] = reportGroup;
                        }
                    }
                }

                // The sheet comes from the first sorted location and is used for both the
                // hierarchy check and hierarchy removal.
                var sheet = document.GetSheet(LocationHelper.GetSheetInfo(locations.First()).SheetKey);
                var definition = sheet.GetDefinition<ReportSheetDefinition>();
                var reportHierarchyService = new ReportHierarchyService(this.documentManager, workbookClient.LocationManager, this.applicationClient.SettingsProvider);

                var containsHierarchy = reportHierarchyService.ContainsHierarchy(definition, selectedLocations);
                var containsGroups = groups.Count > 0;
                // The user is only prompted when something would be broken. OK sets the break
                // flag; Cancel clears the clipboard and aborts, so no cut data remains for content
                // that was never removed.
                if (containsGroups || containsHierarchy)
                {
                    if (this.applicationClient.DialogClient.GetOkCancelInput(Strings.RemoveGroupsAndHierarchiesMessage))
                    {
                        isBreak = true;
                    }
                    else
                    {
                        this.clipboardClient.Clear();
                        return;
                    }
                }

                // With no groups and no hierarchy the break flag stays false.
                this.CreateAndExecuteActions(this.documentManager, document, sheet, workbookClient, selectedLocations, groups.Values, isBreak, containsHierarchy);
            }
        }

        /// <summary>
        /// Both CanCopy and Validate rebuild and rerun every rule on each call.
        /// </summary>
        public bool CanCopy(IEnumerable<ILocationInfo> locations, bool isCutOperation)
        {
            return this.ValidateInternal(locations, isCutOperation).IsValid;
        }

        public RuleResult Validate(IEnumerable<ILocationInfo> locations, bool isCutOperation)
        {
            return this.ValidateInternal(locations, isCutOperation);
        }

        private void ClearContent(
            IEnumerable<Location> locations,
            IWorkbookClient workbookClient,
            Document document)
        {
            // No removed locations means there is nothing to clear, so the helper is not called.
            if (!locations.Any())
            {
                return;
            }

            ClearContentHelper.ClearContent(this.applicationClient, workbookClient, document, locations, this.documentManager);
        }

        private IBusinessRule[] RetrieveRules(IEnumerable<ILocationInfo> locations, bool isCutOperation)
        {
            // The document may be null here; it is passed to ReportDefinitionExistRule as is.
            IWorkbookClient client = this.applicationClient.GetActiveWorkbookClient();
            var document = this.documentManager.GetDocument(client);

            // Order matters because ValidateInternal stops at the first failing rule, so it
            // decides which error message the user sees.
            IBusinessRule[] rules = new IBusinessRule[]
            {
                new LocationSelectionRule(locations),
                new LocationTypeValidationRule(locations),
                new MultipleSheetSelectionRule(client.CountOfSheetsSelected),
                isCutOperation ? new ContiguousLocationsRule(locations, Strings.CuttingNoncontiguousCellRangeNotAllowed, true, false) :
                    new ContiguousLocationsRule(locations, Strings.CopyingNoncontiguousCellRangeNotAllowed, true, false),
                new ReportDefinitionExistRule(document, client.LocationManager, locations, isCutOperation)
            };

            return rules;
        }

        /// <summary>
        /// Returns the first failing rule's own result and message; if all rules pass, it returns a
        /// valid result with an empty message.
        /// </summary>
        private RuleResult ValidateInternal(IEnumerable<ILocationInfo> locations, bool isCutOperation)
        {
            IEnumerable<IBusinessRule> rules = this.RetrieveRules(locations, isCutOperation);

            foreach (var rule in rules)
            {
                RuleResult result = rule.IsValid();
                if (!result.IsValid)
                {
                    return result;
                }
            }

            return new RuleResult() { IsValid = true, ErrorMessage = string.Empty };
        }

        private static List<ReportPartContent> GetReportPartContents(IEnumerable<ILocationInfo> locations, Document document, IWorkbookClient workbookClient)
        {
            // Part content is looked up in the definition of the active worksheet.
            var definition = document.GetReportSheetDefinition(workbookClient.GetActiveWorksheetClient());

            var reportPartContents = new List<ReportPartContent>();

            ILocationInfo[] locationInfos = locations.ToArray();
            int index = 0;

            // The index counter pairs each returned Location with the location info at the same
            // position in the input array.
            foreach (Location location in workbookClient.LocationManager.GetLocations(locationInfos))
            {
                ReportPartContent reportPartContent = null;
                ILocationInfo locationInfo = locationInfos[index++];

                ReportPart reportPart = definition.GetPart(location);
                // Criteria and label content are carried over. Any other content, or no part at
                // all, still yields an entry with only the location, so the list keeps one entry
                // per selected cell.
                if (reportPart?.Content is ReportCriteria)
                {
                    reportPartContent = new ReportPartContent(locationInfo, (ReportCriteria)reportPart.Content);
                }
                else if (reportPart?.Content is ReportLabel)
                {
                    reportPartContent = new ReportPartContent(locationInfo, (ReportLabel)reportPart.Content);
                }
                else
                {
                    reportPartContent = new ReportPartContent(locationInfo);
                }

                reportPartContents.Add(reportPartContent);
            }

            return reportPartContents;
        }

        /// <summary>
        /// Uses the first and last sorted entries as corners. Example: first B2 (column 2, row 2),
        /// last D5 (column 4, row 5) gives width 4-2+1=3 and height 5-2+1=4; a single cell gives 1
        /// by 1. An empty list throws in First.
        /// </summary>
        private static (int width, int height) GetWidthAndHeight(IList<ILocationInfo> locations)
        {
            var rangeStart = LocationHelper.GetCellAddress(locations.First());
            var rangeEnd = LocationHelper.GetCellAddress(locations.Last());

            int width = rangeEnd.Column - rangeStart.Column + 1;
            int height = rangeEnd.Row - rangeStart.Row + 1;

            return (width, height);
        }

        private void SetupClipBoard(IEnumerable<ILocationInfo> locations, Document document, IWorkbookClient workbookClient, bool isCutOperation)
        {
            // Clearing first means a failure while building the content leaves an empty clipboard
            // rather than stale data.
            this.clipboardClient.Clear();

            var reportDefinitions = CopyDefinitionService.GetReportPartContents(locations, document, workbookClient);
            (int width, int height) = CopyDefinitionService.GetWidthAndHeight(locations.ToList());

            this.clipboardClient.SetData(new CopyDefinitionInfo()
            {
                IsCutOperation = isCutOperation,
                ReportDefinitions = reportDefinitions,
                Height = height,
                Width = width
            });
        }

        /// <summary>
        /// Hierarchy removal runs first and only when the user agreed to break and hierarchies are
        /// present. If it does not complete, the cut stops with no groups or contents removed.
        /// </summary>
        private void CreateAndExecuteActions(DocumentManager documentManager, Document document, Sheet sheet, IWorkbookClient workbookClient, IEnumerable<Location> locations, IEnumerable<ReportGroupInfo> reportGroupInfos, bool breakGroupsAndHierarchies, bool containsHierarchies)
        {
            ActionResult actionResult;
            var removeAction = new RemoveReportPartContentsAction(documentManager, document, workbookClient.LocationManager, locations);

            if (breakGroupsAndHierarchies && containsHierarchies)
            {
                var removeHierarchyAction = new RemoveHierarchyAction(documentManager, document, sheet, locations);
                actionResult = removeHierarchyAction.Execute();
                if (actionResult.EndState != ActionEndState.Completed)
                {
                    return;
                }
            }

            var removeGroupsAction = new RemoveReportGroupsAction(documentManager, document, reportGroupInfos);
            // Combines content removal and group removal into one cut action, passing on whether
            // groups may be broken.
            var cutAction = new CutElementsAction(removeAction, removeGroupsAction, breakGroupsAndHierarchies);
            actionResult = cutAction.Execute();

            // Cell content is cleared only on completion, and only at the locations removeAction
            // reports as removed, which may be fewer than were selected.
            if (actionResult.EndState == ActionEndState.Completed)
            {
                this.ClearContent(removeAction.RemovedContentLocations, workbookClient, document);
            }
        }
    }
}
