/*
 * Checks and then carries out switching a set of calendar (time) elements in one report location
 * between relative and fixed identities. CanSwitchTimeElementRelativity runs a hierarchy check,
 * then checks the location's report part and any report group, and returns a verdict the caller
 * acts on, for example by prompting. SwitchTimeElements offers to remove an intersecting
 * hierarchy, reloads the document definition, and replaces the elements through
 * ReplaceReportElementsRemoveGroupAction, for one part or for all of a group's parts depending on
 * the break-group response. Each public method sets documentDefinition and documentHasGroups
 * before any private helper reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using ElvaVio.OfficeConnect.Reporting.Services;
using CalendarElementIdentity = ElvaVio.Reporting.DataAdapter.CalendarElementIdentity;
using ReportElementIdentity = ElvaVio.Reporting.DataAdapter.ReportElementIdentity;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Encapsulates switching the relativity of the Time Element within a location.
    /// </summary>
    public class SwitchTimeElementRelativityService : ISwitchTimeElementRelativityService
    {
        readonly DocumentManager documentManager;
        readonly DataSession dataSession;
        /// <summary>
        /// The identities to replace. The constructor rejects null or empty, and the same
        /// enumerable is read again by every validation and switch.
        /// </summary>
        readonly IEnumerable<CalendarElementIdentity> existingTimeElements;
        readonly Document document;
        /// <summary>
        /// Reloaded by both public methods. GetNewTimeElementIdentities reads its ReportDate.
        /// </summary>
        ReportDocumentDefinition documentDefinition;
        readonly ILocationInfo locationInfoToSwitch;
        readonly ILocationManager locationManager;
        /// <summary>
        /// True maps each element to its relative identity. False maps it to the Id of the element
        /// found at the report date.
        /// </summary>
        readonly bool switchToRelative;
        /// <summary>
        /// Cached from documentDefinition.HasGroups. It decides whether the group lookup runs at
        /// all.
        /// </summary>
        bool documentHasGroups;
        readonly IWorkbookClient workbookClient;
        readonly IReportHierarchyService reportHierarchyService;

        /// <summary>
        /// Encapsulates switching the relativity of the Time Element within a location.
        /// </summary>
        /// <param name="timeElementIdentities">The time element identities.</param>
        /// <param name="locationInfoToSwitch">The location information to switch.</param>
        /// <param name="makeTimeElementRelative">if set to <c>true</c> [make time element relative].</param>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="dataSession">The data session.</param>
        /// <param name="document">The document.</param>
        /// <param name="workbookClient">The workbook client.</param>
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
            if (timeElementIdentities.IsNullOrEmpty())
                throw new ArgumentException(Strings.ParameterNullOrEmptyMessage, nameof(timeElementIdentities));

            // Only a reference to the caller's sequence is kept. If that sequence changes later,
            // the check and the switch can see different elements.
            this.existingTimeElements = timeElementIdentities;
            this.locationInfoToSwitch = locationInfoToSwitch ?? throw new ArgumentNullException(nameof(locationInfoToSwitch));
            switchToRelative = makeTimeElementRelative;
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.dataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            // Read from workbookClient only after the null check at 66. The order matters:
            // otherwise a null client would raise NullReferenceException instead of
            // ArgumentNullException.
            this.locationManager = workbookClient.LocationManager;
            // One hierarchy service per instance, shared by the hierarchy check and by
            // ConditionallyPromptAndRemoveHierarchy.
            reportHierarchyService = new ReportHierarchyService(this.documentManager, locationManager, settingsProvider);
        }

        /// <summary>
        /// Check to see if the Time Element can be switched in a location.
        /// </summary>
        /// <returns>A CanSwitchTimeElementRelativityResult indicating the result of the validation.</returns>
        public CanSwitchTimeElementRelativityResult CanSwitchTimeElementRelativity()
        {
            var location = locationManager.GetLocation(locationInfoToSwitch);
            var sheet = document.GetSheet(LocationHelper.GetSheetInfo(locationInfoToSwitch).SheetKey);
            var reportSheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();

            // The hierarchy check runs first, with reportSheetDefinition possibly null. A failure
            // returns MustPromptForHierarchyRuleViolation before the definitions are loaded or any
            // part or group is examined.
            var hierarchyResult = ApplyReportPartContentHelper.DoesLocationIntersectHierarchy(reportSheetDefinition, reportHierarchyService, new[] { location });
            if (!hierarchyResult.IsValid)
            {
                return CanSwitchTimeElementRelativityResult.MustPromptForHierarchyRuleViolation;
            }

            // The definition is used without a null check, so a document lacking a
            // ReportDocumentDefinition throws at HasGroups.
            documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            documentHasGroups = documentDefinition.HasGroups;

            // Stays Unknown when the sheet or its ReportSheetDefinition is missing.
            var restult = CanSwitchTimeElementRelativityResult.Unknown;
            if (sheet != null && reportSheetDefinition != null)
            {
                restult = ValidateLocation(reportSheetDefinition, location, existingTimeElements);
            }

            return restult;
        }

        /// <summary>
        /// Switching the Time Elements in a location.
        /// </summary>
        /// <returns>A SwitchTimeElementRelativityResult>.</returns>
        public SwitchTimeElementRelativityResult SwitchTimeElements(BreakGroupPromptResponse groupBehavior)
        {
            // A false return ends the switch with BreakSpreadLocationNotAllowed. In that case no
            // definition is reloaded and no element is replaced.
            if (!ConditionallyPromptAndRemoveHierarchy())
            {
                return SwitchTimeElementRelativityResult.BreakSpreadLocationNotAllowed;
            }

            // Hierarchy was conditionally removed. Refresh the definitions.
            documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            // Removing the hierarchy can change the groups, so the flag is recomputed before
            // ProcessLocation reads it.
            documentHasGroups = documentDefinition.HasGroups;

            var result = SwitchTimeElementRelativityResult.None;

            // The location is resolved from the workbook's full name and sheet key.
            // CanSwitchTimeElementRelativity instead uses locationManager.GetLocation directly.
            var locationToUpdate = LocationHelper.GetLocation(
                workbookClient.LocationManager,
                workbookClient.FullName,
                LocationHelper.GetSheetInfo(locationInfoToSwitch).SheetKey,
                locationInfoToSwitch);
            var sheetInfo = LocationHelper.GetSheetInfo(locationInfoToSwitch);
            var sheet = document.GetSheet(sheetInfo.SheetKey);
            var rsd = sheet?.GetDefinition<ReportSheetDefinition>();

            // If the sheet or its definition is missing, nothing runs and result stays None.
            if (sheet != null && rsd != null)
            {
                result = ProcessLocation(
                    sheet,
                    rsd,
                    locationToUpdate,
                    existingTimeElements,
                    groupBehavior);
            }

            return result;
        }

        /// <summary>
        /// The checks run in order: the part exists, the part contains the elements under
        /// AllEnabled filtering, then the group rules. The first failure decides the result, and
        /// Allowed comes only when the location has no report group.
        /// </summary>
        CanSwitchTimeElementRelativityResult ValidateLocation(
            ReportSheetDefinition reportSheet,
            Location location,
            IEnumerable<CalendarElementIdentity> timeElementItentities)
        {
            var part = reportSheet.GetPart(location);
            if (part == null)
            {
                return CanSwitchTimeElementRelativityResult.NotFound;
            }

            if (!part.ContainsElements(dataSession.DataInstance, timeElementItentities, ReportElementFilterOptions.AllEnabled))
            {
                return CanSwitchTimeElementRelativityResult.NotFound;
            }

            if (documentHasGroups)
            {
                var groupInfo = ReportGroupInfo.GetReportGroupInfo(document, location.LocationInfo, workbookClient.LocationManager);
                if (groupInfo.HasReportGroup)
                {
                    return ValidateSwitchWithinGroupLocation(groupInfo, timeElementItentities);
                }
            }

            return CanSwitchTimeElementRelativityResult.Allowed;
        }

        /// <summary>
        /// Conditionally determines if the group can remain intact. A group can remain intact if the TE to switch is
        /// not a primary element in any of the parts of a group.
        /// </summary>
        /// <param name="groupInfo">The information on the group containing the TEs to switch.</param>
        /// <param name="timeElementItentities">The TEs to switch.</param>
        /// <returns>A value indicating if the validation was successful.</returns>
        static CanSwitchTimeElementRelativityResult ValidateSwitchWithinGroupLocation(ReportGroupInfo groupInfo, IEnumerable<CalendarElementIdentity> timeElementItentities)
        {
            // Flattens every primary element set of the group and keeps only calendar identities.
            // Example: the sets are {A,B} and {C}. Switching {B,D} overlaps, so
            // CannotReplaceGroupPrimaryMember; switching {D} gives MustPromptForBreakOrKeep.
            var groupTimeElements =
                new HashSet<CalendarElementIdentity>(
                    groupInfo.Group.PrimaryElementSets.Select(s => s).SelectMany(e => e).OfType<CalendarElementIdentity>());
            if (groupTimeElements.Overlaps(timeElementItentities))
            {
                return CanSwitchTimeElementRelativityResult.CannotReplaceGroupPrimaryMember;
            }

            return CanSwitchTimeElementRelativityResult.MustPromptForBreakOrKeep;
        }

        SwitchTimeElementRelativityResult ProcessLocation(
            Sheet sheet,
            ReportSheetDefinition reportSheetDefinition,
            Location location,
            IEnumerable<CalendarElementIdentity> timeElementItentitiesToReplace,
            BreakGroupPromptResponse groupBehavior)
        {
            // These are the same two checks as ValidateLocation, run again on the reloaded
            // document. Both failures map to PartNotFound.
            var part = reportSheetDefinition.GetPart(location);
            if (part == null)
            {
                return SwitchTimeElementRelativityResult.PartNotFound;
            }

            // Double check we're actually replacing something
            if (!part.ContainsElements(dataSession.DataInstance, timeElementItentitiesToReplace, ReportElementFilterOptions.AllEnabled))
            {
                return SwitchTimeElementRelativityResult.PartNotFound;
            }

            var result = SwitchTimeElementRelativityResult.None;
            var switchedWithinGroup = false;

            if (documentHasGroups)
            {
                var groupInfo = ReportGroupInfo.GetReportGroupInfo(document, location.LocationInfo, workbookClient.LocationManager);
                if (groupInfo.HasReportGroup)
                {
                    // SwitchWithinGroup returns None when its action completes normally. The
                    // fallback below is skipped once the group path has been taken.
                    result = SwitchWithinGroup(sheet, reportSheetDefinition, part, groupInfo, timeElementItentitiesToReplace, groupBehavior);
                    switchedWithinGroup = true;
                }
            }

            // Unable to switch within group; do this one at a time
            if (!switchedWithinGroup && result == SwitchTimeElementRelativityResult.None)
            {
                // This path replaces elements in just this part, with no group to remove. The new
                // identities come lazily from GetNewTimeElementIdentities, so they are computed
                // when the action enumerates them.
                var replaceReportElementsRemoveGroupAction = new ReplaceReportElementsRemoveGroupAction(
                    workbookClient.FullName,
                    dataSession.DataInstance,
                    documentManager,
                    document,
                    sheet,
                    new[] { part },
                    timeElementItentitiesToReplace,
                    GetNewTimeElementIdentities(timeElementItentitiesToReplace),
                    reportGroupToRemove: null,
                    locationManager: workbookClient.LocationManager);

                var actionResult = replaceReportElementsRemoveGroupAction.Execute();
                result = ActionResultToSwitchTimeElementRelativityResult(actionResult);
            }

            return result;
        }

        SwitchTimeElementRelativityResult SwitchWithinGroup(
            Sheet sheet,
            ReportSheetDefinition reportSheetDefinition,
            ReportPart reportPart,
            ReportGroupInfo groupInfo,
            IEnumerable<CalendarElementIdentity> timeElementItentities,
            BreakGroupPromptResponse groupBehavior)
        {
            var groupTimeElements =
                new HashSet<CalendarElementIdentity>(
                    groupInfo.Group.PrimaryElementSets.Select(s => s).SelectMany(e => e).OfType<CalendarElementIdentity>());
            // A deferred query, evaluated again by IsNullOrEmpty and by the action. This rule is
            // looser than the validation, which rejects any overlap. Example: request {A,D} with
            // primary {A,B} gives {D}, so only D is replaced. Request {A} gives an empty set, so
            // CannotReplaceGroupPrimaryMember.
            var notGroupElements = timeElementItentities.Except(groupTimeElements);

            if (notGroupElements.IsNullOrEmpty())
            {
                return SwitchTimeElementRelativityResult.CannotReplaceGroupPrimaryMember;
            }

            switch (groupBehavior)
            {
                // Replaces in this single part and passes groupInfo, so the action is given the
                // group to remove.
                case BreakGroupPromptResponse.AllBreakGroup:
                    var replaceReportElementsRemoveGroupAction = new ReplaceReportElementsRemoveGroupAction(
                        workbookClient.FullName,
                        dataSession.DataInstance,
                        documentManager,
                        document,
                        sheet,
                        new[] { reportPart },
                        notGroupElements,
                        GetNewTimeElementIdentities(notGroupElements),
                        groupInfo,
                        workbookClient.LocationManager);

                    var actionResult = replaceReportElementsRemoveGroupAction.Execute();
                    return ActionResultToSwitchTimeElementRelativityResult(actionResult);

                // Replaces in every part of the group, each resolved through
                // reportSheetDefinition.GetPart. The group to remove is passed as null.
                case BreakGroupPromptResponse.BreakGroupPartOnly:
                    var replaceReportElementsRemoveGroupActionPartOnly = new ReplaceReportElementsRemoveGroupAction(
                        workbookClient.FullName,
                        dataSession.DataInstance,
                        documentManager,
                        document,
                        sheet,
                        groupInfo.Group.Parts.Select(p => reportSheetDefinition.GetPart(p.Location)),
                        notGroupElements,
                        GetNewTimeElementIdentities(notGroupElements),
                        null,
                        workbookClient.LocationManager);

                    var actionResultPartOnly = replaceReportElementsRemoveGroupActionPartOnly.Execute();
                    return ActionResultToSwitchTimeElementRelativityResult(actionResultPartOnly);

                // Any other response returns BreakSpreadLocationNotAllowed without running an
                // action.
                default:
                    return SwitchTimeElementRelativityResult.BreakSpreadLocationNotAllowed;
            }
        }

        /// <summary>
        /// UserAbort maps to the same value as a declined hierarchy prompt. Every end state not
        /// listed, including success, maps to None.
        /// </summary>
        static SwitchTimeElementRelativityResult ActionResultToSwitchTimeElementRelativityResult(ActionResult actionResult)
        {
            switch (actionResult.EndState)
            {
                case ActionEndState.Failed:
                    return SwitchTimeElementRelativityResult.ActionFailed;
                case ActionEndState.InformationNeeded:
                    return SwitchTimeElementRelativityResult.InformationNeeded;
                case ActionEndState.UserAbort:
                    return SwitchTimeElementRelativityResult.BreakSpreadLocationNotAllowed;
                default:
                    return SwitchTimeElementRelativityResult.None;
            }
        }

        /// <summary>
        /// A lazy iterator. ReportDate and switchToRelative are read when the sequence is
        /// enumerated, not when this method is called.
        /// </summary>
        IEnumerable<CalendarElementIdentity> GetNewTimeElementIdentities(
            IEnumerable<CalendarElementIdentity> timeElements)
        {
            var reportDate = documentDefinition.ReportDate;
            foreach (var timeElementToReplace in timeElements)
            {
                var existingTimeElement = dataSession.CalendarManager.GetElement(timeElementToReplace, reportDate);
                // The cast with as yields null when the Id is not a CalendarElementIdentity.
                var newTimeElementIdentity =
                    switchToRelative
                        ? dataSession.CalendarManager.GetRelativeElementIdentity(existingTimeElement, reportDate)
                        : existingTimeElement.Id as CalendarElementIdentity;

                // A null result falls back to the original identity, so the output lines up
                // one-to-one with the input. Example: inputs [X,Y], where Y has no relative form,
                // give [X', Y].
                yield return newTimeElementIdentity ?? timeElementToReplace;
            }
        }

        /// <summary>
        /// Passes only this location. The caller treats false as the user declining, and the switch
        /// stops.
        /// </summary>
        bool ConditionallyPromptAndRemoveHierarchy()
        {
            return ApplyReportPartContentHelper.ConditionallyPromptAndRemoveHierarchy(
                workbookClient.GetActiveWorksheetClient(),
                workbookClient.DialogClient,
                reportHierarchyService,
                new[] { locationInfoToSwitch },
                workbookClient.LocationManager,
                document);
        }
    }
}
