/*
 * Runs the apply of selected report elements (entity identities) to spreadsheet locations in the
 * active workbook, plus lighter checks that tell callers whether an apply may go ahead. Each entry
 * point resolves the active book, report date and relative-date setting, then turns the identities
 * and locations into one ApplyActionInput that every later step reads and some steps change.
 * ApplyAsync runs business rules, asks the user about cells, hierarchies, groups and replacement,
 * then picks an apply action and refreshes the grid. Any failed rule or declined prompt ends the
 * apply with false. The active book is looked up once per instance and cached.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Operations.Validations.Apply;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Holds no per-call state except the cached book; every other field is a dependency fixed at
    /// construction.
    /// </summary>
    public class ApplyReportCriteriaOperation : IApplyReportPartContentAsync<IEnumerable<EntityIdentity>>
    {
        private readonly ISpreadsheetApplicationClientAsync applicationClient;
        private readonly DocumentManager documentManager;
        private readonly IApplyUserClient userClient;
        private readonly IReportElementAccess reportElementAccess;
        private readonly ICalendarElementAccessAsync calendarElementAccess;
        private readonly DataInstance dataInstance;
        private readonly IReportSettings reportSettings;
        private readonly IReportHierarchyService reportHierarchyService;
        private readonly IApplicationSettings applicationSettings;
        private readonly ICalendarInfoProviderAsync calendarInfoProvider;
        /// <summary>
        /// Filled on the first GetBookInfo call and reused by every later call, so one instance
        /// always works against the workbook that was active at that first call.
        /// </summary>
        private BookInfo bookInfo;

        public ApplyReportCriteriaOperation(
            ISpreadsheetApplicationClientAsync applicationClient,
            DocumentManager documentManager,
            IApplyUserClient userClient,
            IReportElementAccess reportElementAccess,
            ICalendarElementAccessAsync calendarElementAccess,
            ICalendarInfoProviderAsync calendarInfoProvider,
            DataInstance dataInstance,
            IReportSettings reportSettings,
            IApplicationSettings applicationSettings,
            ISettingsProvider settingsProvider)
        {
            this.applicationClient = applicationClient.IfNull(nameof(applicationClient));
            this.documentManager = documentManager.IfNull(nameof(documentManager));
            this.userClient = userClient.IfNull(nameof(userClient));
            this.reportElementAccess = reportElementAccess.IfNull(nameof(reportElementAccess));
            this.calendarElementAccess = calendarElementAccess.IfNull(nameof(calendarElementAccess));
            this.calendarInfoProvider = calendarInfoProvider.IfNull(nameof(calendarInfoProvider));
            this.dataInstance = dataInstance.IfNull(nameof(dataInstance));
            this.reportSettings = reportSettings.IfNull(nameof(reportSettings));
            // The hierarchy service is built here from the stored document manager and the
            // client's location manager, so it works on the same documents as this operation;
            // settingsProvider is used only for it and is not kept.
            reportHierarchyService = new ReportHierarchyService(
                this.documentManager,
                this.applicationClient.LocationManager,
                settingsProvider.IfNull(nameof(settingsProvider)));
            this.applicationSettings = applicationSettings.IfNull(nameof(applicationSettings));
        }

        /// <summary>
        /// Passing null data means the overload below returns false at once, so this form never
        /// reaches validation.
        /// </summary>
        public async Task<bool> CanApplyAsync(IEnumerable<ILocationInfo> locations)
        {
            return await CanApplyAsync(locations, dataToApply: null).ConfigureAwait(false);
        }

        public async Task<bool> CanApplyAsync(IEnumerable<ILocationInfo> locations, IEnumerable<EntityIdentity> dataToApply)
        {
            // Null or empty data short-circuits to false without touching the workbook or the
            // calendar.
            if (dataToApply.IsNullOrEmpty())
            {
                return false;
            }

            // Runs the full rule set, stopping at the first rule that fails.
            var result = await ValidateAsync(locations, dataToApply).ConfigureAwait(false);
            return result.IsValid;
        }

        /// <summary>
        /// Validates without prompting and without showing messages, so callers get the first
        /// failing RuleResult and can decide how to report it.
        /// </summary>
        public async Task<RuleResult> ValidateAsync(IEnumerable<ILocationInfo> locations, IEnumerable<EntityIdentity> dataToApply)
        {
            var bookInfo = await GetBookInfo().ConfigureAwait(false);
            var calendarRange = await calendarInfoProvider.GetCalendarRangeAsync().ConfigureAwait(false);
            // The report date is derived from the calendar range and the book's document, and the
            // relative-date default from the document and report settings; the same three steps
            // open IsApplyAllowedAsync and ApplyAsync so all three build input the same way.
            var reportDate = ApplyReportPartContentHelper.GetValidReportDate(calendarRange, bookInfo.Document);
            var areDatesRelative = ApplyReportPartContentHelper.AreDatesRelativeByDefault(bookInfo.Document, reportSettings);

            // Locations are materialized into a list here, while the other entry points pass the
            // sequence as given.
            var input = await dataToApply.AsEnumerable()
                .ToApplyActionInput(
                    locations.ToList(),
                    reportDate,
                    areDatesRelative,
                    reportElementAccess,
                    calendarElementAccess,
                    dataInstance
                    ).ConfigureAwait(false);

            return await ValidateInternal(
                input,
                bookInfo.Document,
                bookInfo.WorkbookClient,
                bookInfo.BookName
                ).ConfigureAwait(false);
        }

        /// <summary>
        /// Delegates with null data; the result then depends on how ToApplyActionInput and the
        /// rules treat a null identity sequence.
        /// </summary>
        public async Task<RuleResult> ValidateAsync(IEnumerable<ILocationInfo> locations)
        {
            return await ValidateAsync(locations, dataToApply: null).ConfigureAwait(false);
        }

        /// <summary>
        /// A lighter check than ValidateAsync: only the tree item selection rule is run, and no
        /// sheet metrics are read.
        /// </summary>
        public async Task<bool> IsApplyAllowedAsync(IEnumerable<ILocationInfo> locations,
            IEnumerable<EntityIdentity> dataToApply)
        {
            if (dataToApply.IsNullOrEmpty())
            {
                return false;
            }

            var bookInfo = await GetBookInfo().ConfigureAwait(false);
            var calendarRange = await calendarInfoProvider.GetCalendarRangeAsync().ConfigureAwait(false);
            var reportDate = ApplyReportPartContentHelper.GetValidReportDate(calendarRange, bookInfo.Document);
            var areDatesRelative = ApplyReportPartContentHelper.AreDatesRelativeByDefault(bookInfo.Document, reportSettings);

            var input = await dataToApply.AsEnumerable()
                .ToApplyActionInput(
                    locations,
                    reportDate,
                    areDatesRelative,
                    reportElementAccess,
                    calendarElementAccess,
                    dataInstance
                    ).ConfigureAwait(false);

            // Only IsValid is used; the rule's error message is dropped and nothing is shown to
            // the user.
            var treeItemRule = new TreeItemSelectionRule(input);
            return treeItemRule.IsValid().IsValid;
        }

        /// <summary>
        /// Order matters: rules run on the raw input, then elements and locations are aligned, then
        /// user prompts may change the locations, and only then are group info and the apply action
        /// built from the final first location. Returns true only when the chosen apply action
        /// reports ActionResult.Success.
        /// </summary>
        public async Task<bool> ApplyAsync(IEnumerable<ILocationInfo> locations, IEnumerable<EntityIdentity> dataToApply)
        {
            // Fetched before the try block, so if no workbook is active the exception leaves
            // before any timing event is started.
            BookInfo bookInfo = await GetBookInfo().ConfigureAwait(false);

            try
            {
                TimingEventSource.Log.EventStarted(EventType.ApplyReportCriteria, bookInfo.BookName);
                var calendarRange = await calendarInfoProvider.GetCalendarRangeAsync().ConfigureAwait(false);
                var reportDate = ApplyReportPartContentHelper.GetValidReportDate(calendarRange, bookInfo.Document);
                var areDatesRelative = ApplyReportPartContentHelper.AreDatesRelativeByDefault(bookInfo.Document, reportSettings);

                TimingEventSource.Log.SubEventStarted(EventType.ApplyReportCriteria, EventType.RetrieveReportPartApplyAccountAndTime, bookInfo.BookName);
                var input = await dataToApply.AsEnumerable()
                    .ToApplyActionInput(
                        locations,
                        reportDate,
                        areDatesRelative,
                        reportElementAccess,
                        calendarElementAccess,
                        dataInstance
                    ).ConfigureAwait(false);
                TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportCriteria, EventType.RetrieveReportPartApplyAccountAndTime, bookInfo.BookName);

                // The active sheet supplies the usage and limit figures the row/column limit rule
                // needs, and later its sheet id and client for hierarchy, group and replace
                // checks.
                var activeSheetClient = await bookInfo.WorkbookClient.GetActiveWorksheetClientAsync().ConfigureAwait(false);

                TimingEventSource.Log.SubEventStarted(EventType.ApplyReportCriteria, EventType.ApplyRules, bookInfo.BookName);
                // The sheet figures are awaited in argument order, before any rule is built.
                var rules = RetrieveRules(
                    bookInfo.Document,
                    input,
                    await bookInfo.WorkbookClient.GetCountOfSheetsSelectedAsync().ConfigureAwait(false),
                    await activeSheetClient.GetLastUsedRowAsync().ConfigureAwait(false),
                    await activeSheetClient.GetLastUsedColumnAsync().ConfigureAwait(false),
                    await activeSheetClient.GetMaximumNumberOfRowsAsync().ConfigureAwait(false),
                    await activeSheetClient.GetMaximumNumberOfColumnsAsync().ConfigureAwait(false));
                // Shows the first failing rule's message and stops; rules after it in the array
                // are not evaluated.
                if (!await WarnForFailedBusinessRule(rules).ConfigureAwait(false)) { return false; }

                input.AlignElementsAndLocations(bookInfo.BookName);  // must align elements and locations before checking ApplyRestrictionsForGroup
                // Checked as a separate step because the multiple-group rule must see the aligned
                // locations.
                if (!await WarnForFailedBusinessRule(RetrieveGeneralGroupApplyRules(bookInfo.Document, input)).ConfigureAwait(false)) { return false; }

                TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportCriteria, EventType.ApplyRules, bookInfo.BookName);

                TimingEventSource.Log.SubEventStarted(EventType.ApplyReportCriteria, EventType.BrowseCellsAndPartAtLocationsForApply, bookInfo.BookName);
                // This may replace input.Locations with a whole row or column, so everything below
                // reads the locations chosen here.
                if (!await CheckForCellApplyAsync(input, bookInfo.BookName).ConfigureAwait(false))
                {
                    return false; // user decided not to continue with multiple cell/row/column apply
                }

                // Requirement: upon applying to a new location within a built report, prompt the user, and if they confirm,
                // the existing report hierarchy is removed so that the new report can be built in the new location.
                bool rulesStatus = await ApplyReportPartContentHelper.ConditionallyPromptAndRemoveHierarchyAsync(
                    activeSheetClient,
                    bookInfo.WorkbookClient.DialogClient,
                    reportHierarchyService,
                    input.Locations,
                    applicationClient.LocationManagerAsync,
                    bookInfo.Document).ConfigureAwait(false);
                if (!rulesStatus) { return false; }

                // Group membership is decided from input.Locations[0] only; with several locations
                // the others do not influence which group is found.
                var groupInfo = await GetGroupInfo(
                    bookInfo.BookName,
                    bookInfo.Document,
                    await activeSheetClient.GetSheetIdAsync().ConfigureAwait(false),
                    input.Locations[0]
                ).ConfigureAwait(false);
                // May remove existing report groups from the document before anything is applied,
                // if the user chose to break the group.
                if (!await VerifyGroupApplyAsync(bookInfo.Document, input, groupInfo).ConfigureAwait(false)) { return false; }

                // Returns MultipleApplyIteration without prompting when adding another iteration
                // to a group's primary elements; otherwise the user's replace choice, which the
                // apply action receives.
                var replaceResponse = await ReplaceOrAppendExistingElements(input, groupInfo, bookInfo.Document, bookInfo.BookName, activeSheetClient).ConfigureAwait(false);
                if (replaceResponse == ReplacePromptResponse.Cancel)
                {
                    return false; // user cancelled the operation
                }

                TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportCriteria, EventType.BrowseCellsAndPartAtLocationsForApply, bookInfo.BookName);
                // The update picks the apply action from group element count, location count and
                // whether the apply targets a group.
                var result = await UpdateDocumentModelAndGrid(bookInfo, input, groupInfo, replaceResponse).ConfigureAwait(false);
                return result == ActionResult.Success;
            }
            finally
            {
                // Runs on every exit, including early false returns and exceptions, so the outer
                // timing event is always closed.
                TimingEventSource.Log.EventCompleted(EventType.ApplyReportCriteria, bookInfo.BookName);
            }
        }

        /// <summary>
        /// Returns true at once when the location is not in a report group; otherwise the user's
        /// answer decides: break the group and continue, apply into the group if the group rules
        /// pass, or stop on any other answer.
        /// </summary>
        private async Task<bool> VerifyGroupApplyAsync(Document document, ApplyActionInput input, ReportGroupInfo groupInfo)
        {
            if (groupInfo.HasReportGroup)
            {
                // The answer is stored on groupInfo, so later steps see the same choice.
                groupInfo.BreakGroupPromptResponse = await userClient.ShouldBreakExistingGroupAsync().ConfigureAwait(false);
                switch (groupInfo.BreakGroupPromptResponse)
                {
                    case BreakGroupPromptResponse.BreakGroup:
                        // Removes the group from the document model right away; this is not undone
                        // if a later step stops the apply.
                        new RemoveReportGroupsAction(documentManager, document, new[] { groupInfo }).Execute();
                        break;
                    case BreakGroupPromptResponse.ApplyToGroup:
                        // The three group rules run in order and the first failure is shown to the
                        // user.
                        if (!await WarnForFailedBusinessRule(RetrieveApplyToGroupRules(input, groupInfo.Group)).ConfigureAwait(false))
                        {
                            return false;
                        }
                        break;
                    default:
                        // Any answer other than break or apply-to-group, such as a cancel, ends
                        // the apply.
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares only the type of the first element of the first primary element set; LINQ First
        /// throws if the group has no primary sets or that set is empty. Example: primary type
        /// Account and applied types {Account, Period} gives true.
        /// </summary>
        private static bool DoesAnyAppliedElementHaveSameTypeAsPrimaryElements(
            ReportGroup group,
            IEnumerable<EntityIdentityInfo> entityIdentityInfoList)
        {
            var primaryElementType = group.PrimaryElementSets.First().First().ElementType;
            // A HashSet collapses repeated types, so the check costs one lookup.
            var appliedElementTypes = new HashSet<ReportElementType>(entityIdentityInfoList.Select(i => i.Identity.ElementType));
            return appliedElementTypes.Contains(primaryElementType);
        }

        /// <summary>
        /// A thin wrapper so callers pass only book, document, sheet and location while this
        /// supplies the async location manager.
        /// </summary>
        private async Task<ReportGroupInfo> GetGroupInfo(string bookName, Document document, Guid sheetKey, ILocationInfo locationinfo)
        {
            return await ReportGroupInfo.GetReportGroupInfoAsync(
                applicationClient.LocationManagerAsync,
                bookName,
                document,
                sheetKey,
                locationinfo).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a content service over the reporting document for the workbook and report date,
        /// creating that document if needed, then fetches cell text for the applied results.
        /// </summary>
        private async Task DisplayContentToGridSurface(
            ApplyActionInput input,
            DateTime reportDate,
            IEnumerable<ApplyResultInfo> elements,
            IWorkbookClientAsync workbookClient)
        {
            // UI must be updated for any element that was just inserted or was replaced in any open document
            var service = new ContentService(
                dataInstance,
                reportElementAccess,
                calendarElementAccess,
                await documentManager.GetOrCreateReportingDocumentAsync(
                    workbookClient,
                    reportDate,
                    new ReportInstanceInfo(dataInstance),
                    applicationSettings).ConfigureAwait(false));
            // Descriptions are gathered before the grid write, so no data lookups happen while
            // screen updates are off.
            var cellValueItemCollection = await service.GetDescriptionAsync(elements).ConfigureAwait(false);
            // The grid is written inside ExecuteWithoutScreenUpdatesAsync, which wraps the cell
            // writes in one call with screen updates suspended.
            await applicationClient.ExecuteWithoutScreenUpdatesAsync(async () =>
            {
                await ApplyReportPartContentHelper.UpdateGridSurfaceAsync(
                    input.GroupElementCount,
                    cellValueItemCollection,
                    elements,
                    workbookClient).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Evaluates rules in the given order, using the async form when a rule offers it; on the
        /// first failure it shows that rule's message, stops, and returns false.
        /// </summary>
        private async Task<bool> WarnForFailedBusinessRule(IEnumerable<IBusinessRule> rules)
        {
            // returning false = stop the apply
            bool allPassed = true;
            foreach (var rule in rules)
            {
                RuleResult result;
                // A rule that implements both interfaces is always run through IsValidAsync.
                if (rule is IBusinessRuleAsync ruleAsync)
                {
                    result = await ruleAsync.IsValidAsync().ConfigureAwait(false);
                }
                else
                {
                    result = rule.IsValid();
                }

                if (!result.IsValid)
                {
                    await userClient.ShowMessageAsync(result.ErrorMessage).ConfigureAwait(false);
                    allPassed = false;
                    // Only one message is ever shown per call, even if several rules would fail.
                    break;
                }
            }
            return allPassed;
        }

        /// <summary>
        /// Rules checked only when the user chose to apply into an existing group; the array order
        /// is the order they are checked and reported.
        /// </summary>
        private static IBusinessRule[] RetrieveApplyToGroupRules(
            ApplyActionInput input,
            ReportGroup reportGroup)
        {
            var rules = new IBusinessRule[]
            {
                new GroupApplyAccountGroupRule(input),
                new GroupApplyMemberExistsRule(input, reportGroup),
                new GroupApplyMultiplePerCoordinateRule(input)
            };
            return rules;
        }

        /// <summary>
        /// Holds a single rule; it needs the aligned locations, so it is evaluated after
        /// AlignElementsAndLocations.
        /// </summary>
        private IBusinessRule[] RetrieveGeneralGroupApplyRules(Document document, ApplyActionInput input)
        {
            var rules = new IBusinessRule[]
            {
                new MultipleGroupSelectionRule(applicationClient.LocationManagerAsync, input.Locations, document),
            };
            return rules;
        }

        /// <summary>
        /// Builds the main rule list in the order it is evaluated, so the earliest failing rule is
        /// the one reported. The limit rule counts as a group action once GroupElementCount is at
        /// least one, and gets the number of identities being applied along with the sheet's used
        /// and maximum extents.
        /// </summary>
        private IBusinessRule[] RetrieveRules(Document document, ApplyActionInput input, int selectedSheetsCount, int lastUsedRow, int lastUsedColumn, int maxRows, int maxColumns)
        {
            var rules = new IBusinessRule[]
            {
                new TreeItemSelectionRule(input),
                new LocationSelectionRule(input.Locations),
                new MultipleSheetSelectionRule(selectedSheetsCount),
                new GroupElementRule(input),
                new LocationTypeValidationRule(input.Locations),
                new ApplyCompatibilityRule(applicationClient.LocationManagerAsync, input.Locations, document, elementsBeingApplied: true),
                new CellSelectionRule(input),
                new RowOrColumnLimitsExceededRule(input.Locations,
                    isGroupAction:input.GroupElementCount >= 1,
                    input.EntityIdentityInfoList.Count,
                    lastUsedRow,
                    lastUsedColumn,
                    maxRows,
                    maxColumns)
            };
            return rules;
        }

        /// <summary>
        /// Same rules and order as ApplyAsync's first check, but without user messages: the first
        /// failing RuleResult is returned as is.
        /// </summary>
        private async Task<RuleResult> ValidateInternal(ApplyActionInput input, Document document, IWorkbookClientAsync workbookClient, string bookName)
        {
            TimingEventSource.Log.EventStarted(EventType.ApplyRules, bookName);
            var activeSheetClient = await workbookClient.GetActiveWorksheetClientAsync().ConfigureAwait(false);
            var rules = RetrieveRules(
                document,
                input,
                await workbookClient.GetCountOfSheetsSelectedAsync().ConfigureAwait(false),
                await activeSheetClient.GetLastUsedRowAsync().ConfigureAwait(false),
                await activeSheetClient.GetLastUsedColumnAsync().ConfigureAwait(false),
                await activeSheetClient.GetMaximumNumberOfRowsAsync().ConfigureAwait(false),
                await activeSheetClient.GetMaximumNumberOfColumnsAsync().ConfigureAwait(false));
            foreach (var rule in rules)
            {
                RuleResult result;
                if (rule is IBusinessRuleAsync ruleAsync)
                {
                    result = await ruleAsync.IsValidAsync().ConfigureAwait(false);
                }
                else
                {
                    result = rule.IsValid();
                }

                if (!result.IsValid)
                {
                    // Returning here leaves the ApplyRules timing event started without its
                    // completion.
                    return result;
                }
            }
            // Reached only when every rule passed; the success result carries an empty error
            // message.
            TimingEventSource.Log.EventCompleted(EventType.ApplyRules, bookName);
            return new RuleResult { IsValid = true, ErrorMessage = string.Empty };
        }

        /// <summary>
        ///     Check if Cells are selected.  If cells are selected, for now we are mapping the apply to just the first cell.
        ///     Direct the apply to apply to the first cell.  If entire rows or columns are selected, give the user
        ///     an option to apply to the first cell only, or the first row/column only.  Or cancel in each case.  This check
        ///     will do nothing if columns of row are selected.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="bookName"></param>
        /// <returns></returns>
        private async Task<bool> CheckForCellApplyAsync(ApplyActionInput input, string bookName)
        {
            var result = true;
            // With no locations there is nothing to apply to, so the apply stops.
            if (input.TotalLocationCount == 0)
            {
                return false;
            }

            var firstLocation = input.Locations.First();
            var firstAddress = LocationHelper.GetCellAddress(firstLocation);
            // Only a first location with positive row and column takes the prompt path; otherwise
            // the result stays true and no prompt is shown.
            if (firstAddress.Row > 0 && firstAddress.Column > 0)
            {
                // A single location gets a choice of cell, whole column or whole row; several
                // locations only get a yes/no confirmation.
                if (input.TotalLocationCount == 1)
                {
                    // Applying to single location of any kind
                    var firstSheet = LocationHelper.GetSheetInfo(firstLocation);
                    // The answer is a LocationType; Cell keeps the location as selected.
                    var locationType = await userClient.WarnAboutApplyingToSingleCellAsync().ConfigureAwait(false);
                    switch (locationType)
                    {
                        case LocationType.Cell:
                            break;
                        // Example: first cell at row 5, column 3 and the user picks EntireColumn,
                        // so the locations become just column 3 on the same sheet and book.
                        case LocationType.EntireColumn:
                            {
                                var newColInfo = new ColumnLocationInfo(firstAddress.Column, firstSheet, bookName);
                                var locationInfo = new CellReferenceLocationInfo(newColInfo);
                                // The list is cleared first so the single row or column location
                                // is the only target left.
                                input.Locations.Clear();
                                input.Locations.Add(locationInfo);
                            }
                            break;
                        case LocationType.EntireRow:
                            {
                                var newRowInfo = new RowLocationInfo(firstAddress.Row, firstSheet, bookName);
                                var locationInfo = new CellReferenceLocationInfo(newRowInfo);
                                input.Locations.Clear();
                                input.Locations.Add(locationInfo);
                            }
                            break;
                        // Any other answer, such as cancelling, makes the method return false so
                        // the apply stops.
                        default:
                            result = false;
                            break;
                    }
                }
                else
                {
                    // Applying to multiple locations: sometimes the locations are cells
                    // We need to ask the user if they are OK with apply going ahead to multiple cells
                    result = await userClient.WarnAboutApplyingToMultipleCellsAsync().ConfigureAwait(false);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the choice the apply action will follow: MultipleApplyIteration for another
        /// iteration of a group's primary element type, otherwise whatever the user picks in the
        /// replace prompt.
        /// </summary>
        private async Task<ReplacePromptResponse> ReplaceOrAppendExistingElements(
            ApplyActionInput input,
            ReportGroupInfo groupInfo,
            Document document,
            string bookName,
            IWorksheetClientAsync sheetClient)
        {
            // Both conditions are needed: the apply must target a group, and an applied element
            // must share the group's primary element type.
            if (groupInfo.ApplyToGroup && DoesAnyAppliedElementHaveSameTypeAsPrimaryElements(groupInfo.Group, input.EntityIdentityInfoList))
            {
                // Applying another iteration of an existing member in the group
                return ReplacePromptResponse.MultipleApplyIteration;
            }
            // The flags tell the prompt whether replacing is possible, whether it is required, and
            // which element type forces it.
            var (canReplace, mustReplace, mustReplaceElementType) = await FindReplaceableElementsAndTypes(
                applicationClient.LocationManagerAsync,
                input,
                document,
                bookName,
                sheetClient).ConfigureAwait(false);
            return await userClient.ShouldReplaceExistingElementsAsync(
                input.Locations, canReplace, mustReplace, mustReplaceElementType).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns all false with an empty type when there is no sheet client, no location, an
        /// empty sheet id, or no matching sheet in the document; otherwise picks the single- or
        /// multi-location search.
        /// </summary>
        private async Task<(bool CanReplace, bool MustReplace, string MustReplaceElementType)> FindReplaceableElementsAndTypes(
            ILocationManagerAsync locationManager,
            ApplyActionInput input,
            Document document,
            string bookName,
            IWorksheetClientAsync sheetClient)
        {
            if (sheetClient == null || input.TotalLocationCount == 0)
            {
                return (false, false, string.Empty);
            }

            // Initialize our questions to what is likely going to be the case in the general, most
            // common situation.  Then adjust them conditionally if we learn otherwise.
            bool canReplace = false;
            bool mustReplace = false;
            string elementType = string.Empty;

            Guid sheetKey = await sheetClient.GetSheetIdAsync().ConfigureAwait(false);
            // An empty sheet key means no report sheet is recorded for the active sheet, so
            // nothing can be replaced.
            if (sheetKey != Guid.Empty)
            {
                var sheet = await document.GetSheetAsync(sheetKey).ConfigureAwait(false);
                if (sheet != null)
                {
                    var definition = sheet.GetDefinition<ReportSheetDefinition>();
                    // More than one location is searched per pairing of identity and location; a
                    // single location is searched against its one cell.
                    if (input.TotalLocationCount > 1)
                    {
                        (canReplace, mustReplace, elementType) =
                            await FindForMultipleLocations(locationManager, input, definition).ConfigureAwait(false);
                    }
                    else
                    {
                        (canReplace, mustReplace, elementType) =
                            await FindForSingleLocation(input, bookName, sheet, definition).ConfigureAwait(false);
                    }
                }
            }

            return (canReplace, mustReplace, elementType);
        }

        /// <summary>
        /// Static because the location manager comes in as an argument. canReplace becomes true if
        /// any paired location already holds a non-injected element of the same type; mustReplace
        /// is set by the first such element whose identity forbids several per coordinate, and the
        /// search ends there.
        /// </summary>
        private static async Task<(bool CanReplace, bool MustReplace, string MustReplaceElementType)> FindForMultipleLocations(
            ILocationManagerAsync locationManager,
            ApplyActionInput input,
            ReportSheetDefinition definition)
        {
            // Initialize our questions to what is likely going to be the case in the general, most
            // common situation.  Then adjust them conditionally if we learn otherwise.
            bool canReplace = false;
            bool mustReplace = false;
            string elementType = string.Empty;

            // Resolves the input locations in one call, so pairing below relies on the returned
            // order matching the identity list.
            var locations = await locationManager.GetLocationsAsync(input.Locations).ConfigureAwait(false);
            // Zip pairs identities and locations by position and stops at the shorter list.
            // Example: three identities and two locations give two pairs, and the third identity
            // is not checked.
            var targetInfos = input.EntityIdentityInfoList.Zip(locations, (e, l) => (e, l));
            foreach(var targetInfo in targetInfos)
            {
                var lookupIdentity = targetInfo.e;
                var location = targetInfo.l;
                var part = definition.GetPart(location);
                var criteria = part?.Content as ReportCriteria;
                if (criteria != null)
                {
                    var identity = criteria.GetElementSet(input.Instance).ElementIdentities().FirstOrDefault(
                        e => e.ElementType.Equals(lookupIdentity.Identity.ElementType));
                    // Injected identities do not count as existing elements, so they never make an
                    // element replaceable.
                    var isExistingElement = identity != null && !(identity is InjectedElementIdentity);
                    // The OR keeps canReplace true once any pair has an existing element.
                    canReplace |= isExistingElement;
                    // Once replacement is mandatory the type name is recorded for the prompt and
                    // later pairs are skipped.
                    if (isExistingElement && lookupIdentity.PreventMultiplePerCoordinate)
                    {
                        mustReplace = true;
                        elementType = lookupIdentity.Identity.ElementType.Name;
                        break;
                    }
                }
            }

            return (canReplace, mustReplace, elementType);
        }

        /// <summary>
        /// Looks up the part at the first location's cell and compares its criteria element types
        /// with each applied identity; report group sub-actions return the defaults without
        /// lookups.
        /// </summary>
        private async Task<(bool CanReplace, bool MustReplace, string MustReplaceElementType)> FindForSingleLocation(
            ApplyActionInput input,
            string bookName,
            Sheet sheet,
            ReportSheetDefinition definition)
        {
            // Initialize our questions to what is likely going to be the case in the general, most
            // common situation.  Then adjust them conditionally if we learn otherwise.
            bool canReplace = false;
            bool mustReplace = false;
            string elementType = string.Empty;

            if (input.IsReportGroupApplySubAction)
            {
                // We don't do any element replacement for report group applies,
                // we simply append the elements to the report group.
                return (canReplace, mustReplace, elementType);
            }

            // Only the first location is used, resolved again from its row and column on this
            // sheet.
            var address = LocationHelper.GetCellAddress(input.Locations.First());
            var location = await LocationHelper.GetLocationAsync(
                applicationClient.LocationManagerAsync,
                bookName,
                sheet.Id,
                address.Row,
                address.Column).ConfigureAwait(false);
            var part = definition.GetPart(location);
            var criteria = part?.Content as ReportCriteria;
            if (criteria != null)
            {
                foreach (var info in input.EntityIdentityInfoList)
                {
                    // The loop stops at the first group entry, so identities after it in the list
                    // are not examined.
                    if (info.IsGroup)
                    {
                        // We don't do any element replacement for report group applies,
                        // we simply append the elements to the report group.
                        break;
                    }

                    var found = criteria.GetElementIdentities(input.Instance).FirstOrDefault(
                        ei => ei.ElementType.Equals(info.Identity.ElementType));
                    // Computed before the null test; the next line needs both a found identity and
                    // one that is not injected.
                    var isExistingElement = !(found is InjectedElementIdentity);
                    if (found != null && isExistingElement)
                    {
                        // Set for any matching existing type; the loop continues unless
                        // replacement is mandatory.
                        canReplace = true;
                        // if the existing identity has the same type as the new identity,
                        // then we know we must replace.
                        if (info.PreventMultiplePerCoordinate)
                        {
                            mustReplace = true;
                            elementType = info.Identity.ElementType.Name;
                            break;
                        }
                    }
                }
            }

            return (canReplace, mustReplace, elementType);
        }

        /// <summary>
        /// Lazily builds the book snapshot once and returns the cached one afterwards.
        /// </summary>
        private async Task<ApplyReportCriteriaOperation.BookInfo> GetBookInfo()
        {
            if (bookInfo == null)
            {
                // Throws InvalidOperationException when no workbook is active, which stops every
                // entry point before any rule runs.
                var workbookClient = applicationClient.GetActiveWorkbookClient() ?? throw new InvalidOperationException("No active workbook found.");
                var bookName = await workbookClient.GetNameAsync().ConfigureAwait(false);

                var bookId = await workbookClient.GetDocumentIdAsync().ConfigureAwait(false);
                // An empty document id leaves Document null instead of querying the document
                // manager.
                var book = bookId.IsEmpty() ? null : documentManager.GetDocument(bookId);
                bookInfo = new BookInfo(workbookClient, bookName, book);
            }
            return bookInfo;
        }

        /// <summary>
        /// Chooses one of four apply actions: a group-element apply when the input holds group
        /// elements, a multi-location or single-location apply otherwise, and a report-group apply
        /// in either location case when the apply targets a group. The grid is redrawn only when
        /// the action completed and was not a report-group apply.
        /// </summary>
        private async Task<ActionResult> UpdateDocumentModelAndGrid(
            BookInfo bookInfo,
            ApplyActionInput input,
            ReportGroupInfo groupInfo,
            ReplacePromptResponse replaceResponse)
        {
            // Set by the report-group branches, whose results are not redrawn by
            // DisplayContentToGridSurface.
            bool skipGridUpdate = false;

            TimingEventSource.Log.SubEventStarted(EventType.ApplyReportCriteria, EventType.PerformApplyAction, bookInfo.BookName);
            ActionResult result;
            IApplyAction applyAction;
            // Group elements take precedence over location count. Example: GroupElementCount 2
            // with three locations still uses ApplyGroupElementAction.
            if (input.GroupElementCount > 0)
            {
                // Must collect and apply a group of elements at one given location
                var groupAction = new ApplyGroupElementAction(
                    bookInfo.WorkbookClient as IWorkbookClient,
                    documentManager,
                    input,
                    new ReportInstanceInfo(input.Instance),
                    applicationSettings);
                applyAction = groupAction;
                result = groupAction.Execute();
            }
            else if (input.TotalLocationCount > 1)
            {
                // Must send multiple targets to the Report Manager
                if (groupInfo.ApplyToGroup)
                {
                    var action = new ApplyElementsToReportGroupAction(
                        documentManager,
                        bookInfo.Document,
                        groupInfo.Sheet,
                        groupInfo.Group,
                        input.EntityIdentityInfoList.Select(x => x.Identity),
                        input.Instance,
                        replaceResponse);
                    applyAction = action;
                    result = action.Execute();
                    // The same report-group action serves the multi-location and single-location
                    // cases; only the branch that reaches it differs.
                    skipGridUpdate = true;
                }
                else
                {
                    var action = new ApplyMultipleLocationAction(
                        bookInfo.WorkbookClient,
                        documentManager,
                        input,
                        new ReportInstanceInfo(input.Instance),
                        replaceResponse,
                        applicationSettings);
                    applyAction = action;
                    result = await action.ExecuteAsync().ConfigureAwait(false);
                }
            }
            else
            {
                // Must send only a single target to the Report Manager
                // The fact that we are here means:
                //  1)  We may or may not be applying to a group.
                //  2)  User selected the "one" location to apply to.
                if (groupInfo.ApplyToGroup)
                {
                    // When applying to a non-empty group at a single intersection, we will need to override
                    // the built-in behavior that would normally replace preexisting elements, because
                    // a group apply means just add to the existing group.
                    var action = new ApplyElementsToReportGroupAction(
                        documentManager,
                        bookInfo.Document,
                        groupInfo.Sheet,
                        groupInfo.Group,
                        input.EntityIdentityInfoList.Select(x => x.Identity),
                        input.Instance,
                        replaceResponse);
                    applyAction = action;
                    result = action.Execute();
                    // Grid refresh is skipped here just as for the multi-location group apply.
                    skipGridUpdate = true;
                }
                else
                {
                    // Receives only the first location, with all identities and the user's replace
                    // choice.
                    var action = new ApplySingleLocationAction(
                        bookInfo.WorkbookClient,
                        documentManager,
                        input.Locations[0],
                        input.EntityIdentityInfoList,
                        input.ReportDate,
                        input.Instance,
                        replaceResponse,
                        applicationSettings);
                    applyAction = action;
                    result = await action.ExecuteAsync().ConfigureAwait(false);
                }
            }
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportCriteria, EventType.PerformApplyAction, bookInfo.BookName);

            TimingEventSource.Log.SubEventStarted(EventType.ApplyReportCriteria, EventType.DisplayApplyActionResults, bookInfo.BookName);
            // A result that did not complete, or a report-group apply, leaves the grid as it is.
            if (result.EndState == ActionEndState.Completed && !skipGridUpdate)
            {
                // UI must be updated for any element that was just inserted or was replaced in any open document
                await DisplayContentToGridSurface(
                    input,
                    input.ReportDate,
                    applyAction.Result,
                    bookInfo.WorkbookClient).ConfigureAwait(false);
            }
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportCriteria, EventType.DisplayApplyActionResults, bookInfo.BookName);
            return result;
        }

        /// <summary>
        /// Immutable snapshot of the active workbook client, its name and its document, which can
        /// be null when the workbook has no document id.
        /// </summary>
        private class BookInfo
        {
            public IWorkbookClientAsync WorkbookClient { get; }
            public string BookName { get; }
            public Document Document { get; }

            public BookInfo(IWorkbookClientAsync workbookClient, string bookName, Document document)
            {
                WorkbookClient = workbookClient;
                BookName = bookName;
                Document = document;
            }
        }
    }
}
