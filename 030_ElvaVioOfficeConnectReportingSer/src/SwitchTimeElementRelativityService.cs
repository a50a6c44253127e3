/*
 * Switches a chosen set of calendar (time) elements in one report part between their relative form
 * and their fixed element identity, using the document's report date. The caller first asks
 * CanSwitchTimeElementRelativity, which checks for a report hierarchy, a part holding the elements
 * and any report group, and returns a result telling the caller whether to prompt.
 * SwitchTimeElements then removes the hierarchy if needed, finds the part and runs a
 * ReplaceReportElementsRemoveGroupAction on it, on the whole group, or not at all, depending on
 * the group answer. Both public methods set documentDefinition and documentHasGroups, which the
 * private methods and the lazy identity mapping read afterwards.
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
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Holds one switch request, made of elements, target location and direction, fixed at
    /// construction. The two public methods re-evaluate the live document each time they are
    /// called.
    /// </summary>
    public class SwitchTimeElementRelativityService : ISwitchTimeElementRelativityService
    {
        private readonly DocumentManager documentManager;
        private readonly DataSession dataSession;
        private readonly Document document;
        /// <summary>
        /// Not readonly because each public method re-reads it. GetNewTimeElementIdentities takes
        /// ReportDate from it, so it must be set before that iterator is enumerated.
        /// </summary>
        private ReportDocumentDefinition documentDefinition;
        private readonly ILocationManager locationManager;
        private readonly IWorkbookClient workbookClient;
        private readonly IEnumerable<CalendarElementIdentity> existingTimeElements;
        private readonly ILocationInfo locationInfoToSwitch;
        private readonly bool switchToRelative;

        /// <summary>
        /// Cached from documentDefinition.HasGroups by each public method, and read by
        /// ValidateLocation and ProcessLocation to decide whether to look for a report group at
        /// all.
        /// </summary>
        private bool documentHasGroups;
        private readonly IReportHierarchyService reportHierarchyService;

        public SwitchTimeElementRelativityService(
            IEnumerable<CalendarElementIdentity> timeElementIdentities,
            ILocationInfo locationInfoToSwitch,
            bool makeTimeElementRelative,
            DocumentManager documentManager,
            DataSession dataSession,
            Document document,
            IWorkbookClient workbookClient,
            ISettingsProvider settingsProvider)
        {
            // A null or empty element list is rejected up front, so every later step can assume at
            // least one element to look for and replace.
            this.existingTimeElements = !timeElementIdentities.IsNullOrEmpty() ? timeElementIdentities : throw new ArgumentException(Strings.ParameterNullOrEmptyMessage, "timeElementIdentities");
            this.locationInfoToSwitch = locationInfoToSwitch ?? throw new ArgumentNullException("locationInfoToSwitch");
            this.switchToRelative = makeTimeElementRelative;
            this.workbookClient = workbookClient ?? throw new ArgumentNullException("workbookClient");
            this.documentManager = documentManager ?? throw new ArgumentNullException("documentManager");
            this.dataSession = dataSession ?? throw new ArgumentNullException("dataSession");
            this.document = document ?? throw new ArgumentNullException("document");
            // Taken from the workbook client, so the null check on workbookClient above must run
            // before this line.
            this.locationManager = this.workbookClient.LocationManager;
            // settingsProvider is passed straight through without a null check, unlike the other
            // dependencies.
            this.reportHierarchyService = new ReportHierarchyService(this.documentManager, this.locationManager, settingsProvider);
        }

        /// <summary>
        /// Returns MustPromptForHierarchyRuleViolation before any other check when the location
        /// touches a hierarchy. Otherwise returns NotFound, Allowed,
        /// CannotReplaceGroupPrimaryMember or MustPromptForBreakOrKeep. Returns Unknown when the
        /// sheet or its report definition is missing.
        /// </summary>
        public CanSwitchTimeElementRelativityResult CanSwitchTimeElementRelativity()
        {
            Location location = this.locationManager.GetLocation(this.locationInfoToSwitch);
            SheetInfo sheetInfo = LocationHelper.GetSheetInfo(this.locationInfoToSwitch);
            Sheet sheet = this.document.GetSheet(sheetInfo.SheetKey);
            ReportSheetDefinition reportSheet = sheet?.GetDefinition<ReportSheetDefinition>();

            // The hierarchy check runs before the sheet null test, so it receives a possibly null
            // reportSheet.
            RuleResult hierarchyResult = ApplyReportPartContentHelper.DoesLocationInsersectHierarchy(reportSheet, this.reportHierarchyService, new ILocationInfo[] { this.locationInfoToSwitch }, this.workbookClient.LocationManager);
            if (!hierarchyResult.IsValid)
            {
                return CanSwitchTimeElementRelativityResult.MustPromptForHierarchyRuleViolation;
            }

            // Loaded here so that ValidateLocation sees the current group state of the document.
            this.documentDefinition = this.document.GetDefinition<ReportDocumentDefinition>();
            this.documentHasGroups = this.documentDefinition.HasGroups;

            // Stays Unknown when the sheet key resolves to no sheet, or to a sheet with no
            // ReportSheetDefinition.
            CanSwitchTimeElementRelativityResult result = CanSwitchTimeElementRelativityResult.Unknown;
            if (sheet != null && reportSheet != null)
            {
                result = this.ValidateLocation(reportSheet, location, this.existingTimeElements);
            }

            return result;
        }

        /// <summary>
        /// groupBehavior is only consulted when the location lies inside a report group. For a
        /// plain part the answer is ignored and the elements are replaced directly.
        /// </summary>
        public SwitchTimeElementRelativityResult SwitchTimeElements(BreakGroupPromptResponse groupBehavior)
        {
            // A false return from the hierarchy prompt or removal stops the switch before anything
            // in the document is read or changed.
            if (!this.ConditionallyPromptAndRemoveHierarchy())
            {
                return SwitchTimeElementRelativityResult.Cancel;
            }

            // Re-read here rather than reused from CanSwitchTimeElementRelativity, so the switch
            // does not depend on that method having been called first.
            this.documentDefinition = this.document.GetDefinition<ReportDocumentDefinition>();
            this.documentHasGroups = this.documentDefinition.HasGroups;

            SwitchTimeElementRelativityResult actionResult = SwitchTimeElementRelativityResult.None;

            // Resolves the location through the workbook full name and sheet key, whereas
            // CanSwitchTimeElementRelativity asks the location manager directly.
            Location location = LocationHelper.GetLocation(this.workbookClient.LocationManager, this.workbookClient.FullName, LocationHelper.GetSheetInfo(this.locationInfoToSwitch).SheetKey, this.locationInfoToSwitch);
            SheetInfo sheetInfo = LocationHelper.GetSheetInfo(this.locationInfoToSwitch);
            Sheet sheet = this.document.GetSheet(sheetInfo.SheetKey);
            ReportSheetDefinition reportSheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();

            if (sheet != null && reportSheetDefinition != null)
            {
                actionResult = this.ProcessLocation(sheet, reportSheetDefinition, location, this.existingTimeElements, groupBehavior);
            }

            return actionResult;
        }

        /// <summary>
        /// Mirrors the first half of ProcessLocation without changing anything. It reports NotFound
        /// for both a missing part and a part lacking any of the requested elements, according to
        /// ContainsElements.
        /// </summary>
        private CanSwitchTimeElementRelativityResult ValidateLocation(ReportSheetDefinition reportSheet, Location location, IEnumerable<CalendarElementIdentity> timeElementItentities)
        {
            ReportPart part = reportSheet.GetPart(location);

            if (part == null)
            {
                return CanSwitchTimeElementRelativityResult.NotFound;
            }

            if (!part.ContainsElements(this.dataSession.DataInstance, timeElementItentities))
            {
                return CanSwitchTimeElementRelativityResult.NotFound;
            }

            // The group lookup is skipped entirely for documents without groups, so such documents
            // always reach Allowed once the part check passes.
            if (this.documentHasGroups)
            {
                ReportGroupInfo reportGroupInfo = ReportGroupInfo.GetReportGroupInfo(this.document, location.LocationInfo, this.workbookClient.LocationManager);
                if (reportGroupInfo.HasReportGroup)
                {
                    return ValidateSwitchWithinGroupLocation(reportGroupInfo, timeElementItentities);
                }
            }

            return CanSwitchTimeElementRelativityResult.Allowed;
        }

        /// <summary>
        /// Decides whether the caller needs to prompt for a report group. Replacing an element that
        /// drives the group is refused outright. Otherwise the user must choose between breaking
        /// and keeping the group.
        /// </summary>
        private static CanSwitchTimeElementRelativityResult ValidateSwitchWithinGroupLocation(ReportGroupInfo groupInfo, IEnumerable<CalendarElementIdentity> timeElementItentities)
        {
            // Flattens every primary element set of the group into one set. OfType drops
            // identities that are not calendar elements, so only time elements can count as group
            // members here.
            HashSet<CalendarElementIdentity> groupElementItentities = new HashSet<CalendarElementIdentity>(groupInfo.Group.PrimaryElementSets.Select(s => s).SelectMany(e => e).OfType<CalendarElementIdentity>());

            // Overlaps is true if any single requested element is a group primary element.
            // Example: primary {A, B} and request {B, C} gives CannotReplaceGroupPrimaryMember,
            // while request {C} gives MustPromptForBreakOrKeep.
            if (groupElementItentities.Overlaps(timeElementItentities))
            {
                return CanSwitchTimeElementRelativityResult.CannotReplaceGroupPrimaryMember;
            }
            else
            {
                return CanSwitchTimeElementRelativityResult.MustPromptForBreakOrKeep;
            }
        }

        /// <summary>
        /// Performs the replacement. ErrorNotFound corresponds to NotFound in ValidateLocation.
        /// </summary>
        private SwitchTimeElementRelativityResult ProcessLocation(
                                            Sheet sheet,
                                            ReportSheetDefinition reportSheetDefinition,
                                            Location location,
                                            IEnumerable<CalendarElementIdentity> timeElementItentitiesToReplace,
                                            BreakGroupPromptResponse groupBehavior)
        {
            ReportPart reportPart = reportSheetDefinition.GetPart(location);

            if (reportPart == null)
            {
                return SwitchTimeElementRelativityResult.ErrorNotFound;
            }

            if (!reportPart.ContainsElements(this.dataSession.DataInstance, timeElementItentitiesToReplace))
            {
                return SwitchTimeElementRelativityResult.ErrorNotFound;
            }

            // None here means "not handled by the group path". Any other value from
            // SwitchWithinGroup is returned as is.
            SwitchTimeElementRelativityResult result = SwitchTimeElementRelativityResult.None;
            if (this.documentHasGroups)
            {
                ReportGroupInfo reportGroupInfo = ReportGroupInfo.GetReportGroupInfo(this.document, location.LocationInfo, this.workbookClient.LocationManager);
                if (reportGroupInfo.HasReportGroup)
                {
                    result = this.SwitchWithinGroup(
                                        sheet,
                                        reportSheetDefinition,
                                        reportPart,
                                        reportGroupInfo,
                                        timeElementItentitiesToReplace,
                                        groupBehavior);
                }
            }

            if (result == SwitchTimeElementRelativityResult.None)
            {
                // Ungrouped path: replaces the requested elements in this one part only. The group
                // info argument is null.
                var action = new ReplaceReportElementsRemoveGroupAction(
                                                                    this.workbookClient.FullName,
                                                                    this.dataSession.DataInstance,
                                                                    this.documentManager,
                                                                    this.document,
                                                                    sheet,
                                                                    new[] { reportPart },
                                                                    timeElementItentitiesToReplace,
                                                                    this.GetNewTimeElementIdentities(timeElementItentitiesToReplace),
                                                                    null,
                                                                    this.workbookClient.LocationManager);
                ActionResult actionResult = action.Execute();
                result = ActionResultToSwitchTimeElementRelativityResult(actionResult);
            }

            return result;
        }

        /// <summary>
        /// Replaces only the requested elements that are not primary group elements. Break limits
        /// the change to this part and hands over the group info. Keep applies it to every part of
        /// the group.
        /// </summary>
        private SwitchTimeElementRelativityResult SwitchWithinGroup(
                                            Sheet sheet,
                                            ReportSheetDefinition reportSheetDefinition,
                                            ReportPart reportPart,
                                            ReportGroupInfo groupInfo,
                                            IEnumerable<CalendarElementIdentity> timeElementItentities,
                                            BreakGroupPromptResponse groupBehavior)
        {
            HashSet<CalendarElementIdentity> groupElementItentities = new HashSet<CalendarElementIdentity>(groupInfo.Group.PrimaryElementSets.Select(s => s).SelectMany(e => e).OfType<CalendarElementIdentity>());

            // Except removes group primary elements and duplicates. Example: request {A, C, C}
            // with group primary {A} leaves {C}. The sequence is lazy and is evaluated again by
            // each consumer.
            IEnumerable<CalendarElementIdentity> elementIdentitiesNotInGroup = timeElementItentities.Except(groupElementItentities);

            // When every requested element is a group primary element, nothing is replaced and
            // Unchanged is returned without running any action.
            if (elementIdentitiesNotInGroup.IsNullOrEmpty())
            {
                return SwitchTimeElementRelativityResult.Unchanged;
            }

            switch (groupBehavior)
            {
                case BreakGroupPromptResponse.Break:
                    // Break: only the current part changes. groupInfo is passed to the action,
                    // unlike the other two action calls.
                    var switchCurrentPartTimeElementsOnly = new ReplaceReportElementsRemoveGroupAction(
                                                                                        this.workbookClient.FullName,
                                                                                        this.dataSession.DataInstance,
                                                                                        this.documentManager,
                                                                                        this.document,
                                                                                        sheet,
                                                                                        new[] { reportPart },
                                                                                        elementIdentitiesNotInGroup,
                                                                                        this.GetNewTimeElementIdentities(elementIdentitiesNotInGroup),
                                                                                        groupInfo,
                                                                                        this.workbookClient.LocationManager);
                    ActionResult currentPartResult = switchCurrentPartTimeElementsOnly.Execute();
                    return ActionResultToSwitchTimeElementRelativityResult(currentPartResult);

                case BreakGroupPromptResponse.Keep:
                    // Keep: each group part's location is mapped back to its ReportPart in this
                    // sheet definition, so all grouped parts switch together and stay consistent.
                    var switchAllPartTimeElements = new ReplaceReportElementsRemoveGroupAction(
                                                                                this.workbookClient.FullName,
                                                                                this.dataSession.DataInstance,
                                                                                this.documentManager,
                                                                                this.document,
                                                                                sheet,
                                                                                groupInfo.Group.Parts.Select(p => reportSheetDefinition.GetPart(p.Location)),
                                                                                elementIdentitiesNotInGroup,
                                                                                this.GetNewTimeElementIdentities(elementIdentitiesNotInGroup),
                                                                                null,
                                                                                this.workbookClient.LocationManager);
                    ActionResult allPartsResult = switchAllPartTimeElements.Execute();
                    return ActionResultToSwitchTimeElementRelativityResult(allPartsResult);

                // Any other prompt response, including a dismissed prompt, is treated as a cancel
                // and changes nothing.
                default:
                    return SwitchTimeElementRelativityResult.Cancel;
            }
        }

        /// <summary>
        /// Translates the action's end state into this service's result type. End states other than
        /// Success, Failed and Canceled map to None.
        /// </summary>
        private static SwitchTimeElementRelativityResult ActionResultToSwitchTimeElementRelativityResult(ActionResult actionResult)
        {
            switch (actionResult.EndState)
            {
                case ActionEndState.Success:
                    return SwitchTimeElementRelativityResult.Success;
                case ActionEndState.Failed:
                    return SwitchTimeElementRelativityResult.Failed;
                case ActionEndState.Canceled:
                    return SwitchTimeElementRelativityResult.Cancel;
                default:
                    return SwitchTimeElementRelativityResult.None;
            }
        }

        /// <summary>
        /// Lazy iterator: nothing runs until the replace action enumerates it, and ReportDate is
        /// read then from whatever documentDefinition holds at that moment. Output order and count
        /// match the input one to one.
        /// </summary>
        private IEnumerable<CalendarElementIdentity> GetNewTimeElementIdentities(IEnumerable<CalendarElementIdentity> timeElements)
        {
            var reportDate = this.documentDefinition.ReportDate;

            foreach (var element in timeElements)
            {
                var calendarElement = this.dataSession.CalendarManager.GetElement(element, reportDate);

                // Relative direction asks the calendar manager for the relative identity at the
                // report date. Otherwise the resolved element's own Id is used, and the as cast
                // yields null if that Id is not a CalendarElementIdentity.
                var identity = this.switchToRelative ?
                    this.dataSession.CalendarManager.GetRelativeElementIdentity(calendarElement, reportDate) :
                    calendarElement.Id as CalendarElementIdentity;

                // A null result from either branch falls back to the original identity, so that
                // element is replaced by itself and the output still has one entry per input.
                yield return identity ?? element;
            }
        }

        // Look for and prompt/remove report hierarchy
        private bool ConditionallyPromptAndRemoveHierarchy()
        {
            // Works on the active worksheet and the workbook dialog client. A false result makes
            // SwitchTimeElements return Cancel.
            return ApplyReportPartContentHelper.ConditionallyPromptAndRemoveHierarchy(
                                                                    this.workbookClient.GetActiveWorksheetClient(),
                                                                    this.workbookClient.DialogClient,
                                                                    this.reportHierarchyService,
                                                                    new ILocationInfo[] { this.locationInfoToSwitch },
                                                                    this.workbookClient.LocationManager,
                                                                    this.document);
        }
    }
}
