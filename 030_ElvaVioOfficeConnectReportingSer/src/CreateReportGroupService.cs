/*
 * Checks whether the selected rows or columns of the active report sheet can become a report
 * group, and creates the group if they can. Validate turns the selected locations into report
 * parts and element identities. It then runs two ordered batches of business rules, each stopping
 * at its first failure. On success it caches the locations, parts, selected elements, their
 * unselected siblings and their shared parent in fields. Execute reads those cached fields, so it
 * must follow a successful Validate on the same instance; it may first remove an existing
 * hierarchy after the user confirms, then passes everything to a CreateReportGroupAction.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class CreateReportGroupService : ICreateReportGroupService
    {
        readonly IWorkbookClient workbookClient;
        readonly DocumentManager documentManager;
        readonly DataInstance dataInstance;
        readonly IReportElementResultProvider elementsProvider;
        readonly DataSession dataSession;
        readonly IReportHierarchyService reportHierarchyService;
        /// <summary>
        /// Set by Validate and read by Execute; these fields stay null until Validate has reached
        /// the point where each is assigned.
        /// </summary>
        IEnumerable<Location> actualLocations;
        IEnumerable<ReportPart> reportParts;
        /// <summary>
        /// Element identities of the selected parts, disabled elements included, in part order.
        /// </summary>
        IEnumerable<ReportElementIdentity> enabledElements;
        /// <summary>
        /// Children of the selected elements' parent that were not selected; held as a deferred
        /// LINQ query that is evaluated only when enumerated.
        /// </summary>
        IEnumerable<ReportElementIdentity> disabledElements;
        /// <summary>
        /// Id of the parent node that all selected elements share; assigned only after every rule
        /// has passed.
        /// </summary>
        EntityIdentity parentEntity;

        public CreateReportGroupService(ApplicationSession applicationSession, IWorkbookClient workbookClient,  IReportElementResultProvider elementsProvider, IReportHierarchyService reportHierarchyService)
        {
            if (applicationSession == null)
            {
                throw new ArgumentNullException(nameof(applicationSession));
            }

            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.elementsProvider = elementsProvider ?? throw new ArgumentNullException(nameof(elementsProvider));
            this.reportHierarchyService = reportHierarchyService ?? throw new ArgumentNullException(nameof(reportHierarchyService));
            documentManager = applicationSession.DocumentManager;

            // The data session is fetched for this workbook's identity and kept in a readonly
            // field, so the instance stays bound to that workbook's data.
            dataSession = applicationSession.GetDataSession(workbookClient.Identity);
            dataInstance = dataSession.DataInstance;
        }

        public RuleResult Validate(IEnumerable<ILocationInfo> locationInfos)
        {
            // Counted first because several rules compare this number with the number of parts and
            // elements found.
            var locationsCount = locationInfos.Count();

            actualLocations = workbookClient.LocationManager.GetLocations(locationInfos);

            var document = documentManager.GetDocument(workbookClient.GetDocumentId());
            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            var sheet = document?.GetSheet(worksheetClient.GetSheetId());
            // Without a document or an active sheet there is nothing to group; the generic
            // no-or-multiple-elements message is reused for this case.
            if (sheet == null)
            {
                return new RuleResult
                {
                    ErrorMessage = Strings.CreateGroupsNoOrMultipleElementsError,
                    IsValid = false
                };
            }

            // This can return fewer parts than there are locations, and the no-elements rule below
            // reports that as a failure.
            reportParts = GetReportParts(actualLocations, sheet);

            IBusinessRule rowColumnSelectionRule = new RowColumnSelectionRule(locationInfos);
            IBusinessRule noElementsBusinessRule = new NoElementsBusinessRule(locationsCount, reportParts);
            // The first batch must pass before elements are read, so every location is known to
            // have a report part when GetReportElementIdentities runs.
            var ruleResult = WarnForFailedBusinessRule(new[]{ rowColumnSelectionRule, noElementsBusinessRule });
            if (!ruleResult.IsValid)
            {
                return ruleResult;
            }

            enabledElements = GetReportElementIdentities(reportParts);
            var elementCount = enabledElements.Count();

            // Example: three selected rows that each hold one element give 3 elements for 3
            // locations and pass; if one row's criteria hold two elements, the count becomes 4 and
            // the rule fails.
            IBusinessRule multipleElementsPerLocationRule = new MultipleElementsPerLocationRule(locationsCount,elementCount);
            IBusinessRule contiguousLocationRule = new ContiguousLocationsRule(locationInfos, Strings.CreateGroupsNoncontiguousRowsOrColumnsError, false);
            IBusinessRule duplicateElementsRule = new DuplicateElementsRule(enabledElements);
            IBusinessRule locationsInReportGroupRule = new LocationsInReportGroupRule(document, sheet.Id, actualLocations, Strings.CreateGroupsExistingGroupLocationError);
            IBusinessRule timeElementRule = new TimeElementRule(enabledElements);
            IBusinessRule unsupportedElementsRule = new UnsupportedElementsRule(enabledElements, elementsProvider);
            // The rules run in this order and only the first failure's message is returned.
            ruleResult = WarnForFailedBusinessRule(new[] { multipleElementsPerLocationRule, rowColumnSelectionRule, contiguousLocationRule, duplicateElementsRule, locationsInReportGroupRule, timeElementRule, unsupportedElementsRule });
            if (!ruleResult.IsValid)
            {
                return ruleResult;
            }

            disabledElements = GetDisabledElements(enabledElements);

            // First cannot throw here: the no-elements rule required at least one location, the
            // count rule required as many elements, and the unsupported-elements rule made sure
            // every node exists and shares one parent.
            parentEntity = elementsProvider.GetNode(enabledElements.First())
                .Parent.Value.Id;
            return new RuleResult() { IsValid = true, ErrorMessage = string.Empty };
        }

        /// <summary>
        /// Looks the document and sheet up again from the workbook but otherwise works only from
        /// the state cached by Validate.
        /// </summary>
        public void Execute()
        {
            var document = documentManager.GetDocument(workbookClient.GetDocumentId());
            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            var sheet = document?.GetSheet(worksheetClient.GetSheetId());
            var sheetDef = sheet?.GetDefinition<ReportSheetDefinition>();

            // If any selected location already belongs to a hierarchy, the user must confirm its
            // removal; Cancel returns before anything in the document changes.
            if (reportHierarchyService.ContainsHierarchy(sheetDef, actualLocations))
            {
                var message = Strings.RemoveHierarchyMessage;
                var accepted = workbookClient.DialogClient.GetOkCancelInput(message);
                if (!accepted)
                {
                    return;
                }

                reportHierarchyService.RemoveHierarchy(document, sheet, actualLocations);
            }

            var action = new CreateReportGroupAction(workbookClient, documentManager, dataInstance, parentEntity, enabledElements, disabledElements, reportParts);
            action.Execute();
        }

        /// <summary>
        /// Collects one part per location in order and stops at the first location that has no
        /// part, so the result can be shorter than the input.
        /// </summary>
        private static List<ReportPart> GetReportParts(IEnumerable<Location> locations, Sheet sheet)
        {
            var reportParts = new List<ReportPart>();
            foreach (var loc in locations)
            {
                var reportPart = sheet.GetReportPart(loc);
                if (reportPart == null)
                {
                    break;
                }

                reportParts.Add(reportPart);
            }

            return reportParts;
        }

        IEnumerable<ReportElementIdentity> GetDisabledElements(IEnumerable<ReportElementIdentity> elements)
        {
            // Uses the first element's parent, which the rules already proved is shared by all
            // selected elements. Children whose Id is not a ReportElementIdentity become null
            // through the as cast and are filtered out.
            var parentNode = elementsProvider.GetNode(elements.First()).Parent;
            var children = parentNode.Children
                .Select(x => x.Value.Id as ReportElementIdentity)
                .Where(x => x != default(ReportElementIdentity))
                .Where(x => !elements.Contains(x));
            return children;
        }

        /// <summary>
        /// Duplicate identities across parts are kept rather than merged.
        /// </summary>
        List<ReportElementIdentity> GetReportElementIdentities(IEnumerable<ReportPart> reportParts)
        {
            var identities = new List<ReportElementIdentity>();
            foreach (var rp in reportParts)
            {
                var ei = rp.Criteria.GetElementIdentities(dataInstance, ReportElementFilterOptions.IncludeDisabledElements);
                identities.AddRange(ei);
            }

            return identities;
        }

        /// <summary>
        /// Evaluates the rules in sequence and returns the first failing result, so later rules
        /// never run after a failure; an empty sequence gives a valid result.
        /// </summary>
        static RuleResult WarnForFailedBusinessRule(IEnumerable<IBusinessRule> rules)
        {
            var ruleResult = new RuleResult { IsValid = true, ErrorMessage = string.Empty };
            foreach (var rule in rules)
            {
                ruleResult = rule.IsValid();
                if (!ruleResult.IsValid)
                {
                    break;
                }
            }

            return ruleResult;
        }

        /// <summary>
        /// Fails when there are no locations, or when some location had no report part and the part
        /// count therefore falls short of the location count.
        /// </summary>
        private sealed class NoElementsBusinessRule : IBusinessRule
        {
            private readonly int locationsCount;
            private readonly IEnumerable<ReportPart> reportParts;

            public NoElementsBusinessRule(int locationsCount, IEnumerable<ReportPart> reportParts)
            {
                this.locationsCount = locationsCount;
                this.reportParts = reportParts;
            }

            public RuleResult IsValid()
            {
                if (locationsCount == 0 || reportParts == null || reportParts.Count() != locationsCount)
                {
                    return new RuleResult
                    {
                        IsValid = false,
                        ErrorMessage = Strings.CreateGroupsNoOrMultipleElementsError
                    };
                }

                return new RuleResult { IsValid = true, ErrorMessage = string.Empty };
            }
        }

        /// <summary>
        /// Requires every element to resolve to a node and every node to have the same parent as
        /// the first one, compared with !=; it stops at the first unknown element or differing
        /// parent, and an empty list is valid.
        /// </summary>
        private sealed class UnsupportedElementsRule : IBusinessRule
        {
            private readonly IEnumerable<ReportElementIdentity> reportElementIdentities;
            private readonly IReportElementResultProvider reportElementResultProvider;
            public UnsupportedElementsRule(IEnumerable<ReportElementIdentity> reportElementIdentities, IReportElementResultProvider elementsProvider)
            {
                this.reportElementIdentities = reportElementIdentities;
                reportElementResultProvider = elementsProvider;
            }

            public RuleResult IsValid()
            {
                ReportElementNode parentNode = null;
                string errors = string.Empty;
                bool valid = true;
                foreach (var elementIdentity in reportElementIdentities)
                {
                    var currentElement = reportElementResultProvider.GetNode(elementIdentity);
                    if (currentElement == null)
                    {
                        //unknown element issue
                        valid = false;
                        errors = Strings.CreateGroupsUnknownElementsError;
                        break;
                    }

                    var currentElementParent = currentElement.Parent;

                    // The first resolved element fixes the parent that every later element must
                    // match.
                    if (parentNode == null)
                    {
                        parentNode = currentElementParent;
                    }
                    else if (parentNode != currentElementParent)
                    {
                        //not siblings issue
                        errors = Strings.CreateGroupsSiblingError;
                        valid = false;
                        break;
                    }
                }

                return new RuleResult { IsValid = valid, ErrorMessage = errors };
            }
        }

        private sealed class MultipleElementsPerLocationRule : IBusinessRule
        {
            private readonly int totalLocationsCount;
            private readonly int totalElementsCount;

            public MultipleElementsPerLocationRule(int totalLocationsCount, int totalElementsCount)
            {
                this.totalLocationsCount = totalLocationsCount;
                this.totalElementsCount = totalElementsCount;
            }
            public RuleResult IsValid()
            {
                string error = null;
                if (totalElementsCount != totalLocationsCount)
                {
                    error = Strings.CreateGroupsNoOrMultipleElementsError;

                }
                // The error is null only when the element and location counts match.
                bool valid = error.IsNullOrEmpty();

                return new RuleResult
                {
                    IsValid = valid,
                    ErrorMessage = error
                };
            }
        }

        /// <summary>
        /// Rejects the whole selection if any element's type cannot be grouped or the element is a
        /// calendar identity; both cases give the same time-element message, and an empty list is
        /// valid.
        /// </summary>
        private sealed class TimeElementRule : IBusinessRule
        {
            private readonly IEnumerable<ReportElementIdentity> reportElementIdentities;

            public TimeElementRule(IEnumerable<ReportElementIdentity> reportElementIdentities)
            {
                this.reportElementIdentities = reportElementIdentities;
            }
            public RuleResult IsValid()
            {
                string error = string.Empty;
                foreach (var elementIdentity in reportElementIdentities)
                {
                    if (!elementIdentity.ElementType.CanGroup)
                    {
                        error = Strings.CreateGroupsTimeElementError;
                        break;
                    }

                    if (elementIdentity is ReportingCalendarElementTypeIdentity || elementIdentity is CalendarElementIdentity)
                    {
                        error = Strings.CreateGroupsTimeElementError;
                        break;
                    }
                }

                return new RuleResult
                {
                    IsValid = error.IsNullOrEmpty(),
                    ErrorMessage = error
                };
            }
        }
    }
}
