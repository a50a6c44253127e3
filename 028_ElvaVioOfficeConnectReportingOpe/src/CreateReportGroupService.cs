/*
 * Checks whether the cells selected in the active worksheet can become a report group, and then
 * creates that group. Validate resolves the selected location infos into locations and report
 * parts. It reads the enabled element identities from each part's criteria and runs two ordered
 * batches of business rules, stopping at the first failure. On success it keeps the locations,
 * parts, selected elements, their unselected siblings and the shared parent in fields. Execute
 * reads that state, so it needs a successful Validate call first; it may remove an existing
 * hierarchy after the user confirms, then runs CreateReportGroupAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Provides an interface for service calls related to #CreateReportGroup command. Can be shared between client- and server-side.
    /// </summary>
    public class CreateReportGroupService : ICreateReportGroupService
    {
        private readonly IWorkbookClient workbookClient;
        private readonly DocumentManager documentManager;
        private readonly DataInstance dataInstance;
        private readonly IReportElementResultProvider elementsProvider;
        private readonly DataSession dataSession;
        private readonly IReportHierarchyService reportHierarchyService;

        /// <summary>
        /// This state is written by Validate and read by Execute. A failed Validate can stop
        /// partway, so the later fields keep the previous run's values or stay null.
        /// </summary>
        private IEnumerable<Location> actualLocations;
        private IEnumerable<ReportPart> reportParts;
        private IEnumerable<ReportElementIdentity> enabledElements;
        private IEnumerable<ReportElementIdentity> disabledElements;
        private EntityIdentity parentEntity;

        public CreateReportGroupService(
            ApplicationSession applicationSession,
            IWorkbookClient workbookClient,
            IReportElementResultProvider elementsProvider,
            IReportHierarchyService reportHierarchyService)
        {
            // applicationSession is only read in this constructor, so it is checked here but not
            // stored.
            if (applicationSession == null)
            {
                throw new ArgumentNullException(nameof(applicationSession));
            }

            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.elementsProvider = elementsProvider ?? throw new ArgumentNullException(nameof(elementsProvider));
            this.reportHierarchyService = reportHierarchyService ?? throw new ArgumentNullException(nameof(reportHierarchyService));
            this.documentManager = applicationSession.DocumentManager;
            // The data session is looked up for this workbook's identity, so the data instance
            // used for element filtering and by the create action belongs to this workbook.
            this.dataSession = applicationSession.GetDataSession(this.workbookClient.Identity);
            this.dataInstance = this.dataSession.DataInstance;
        }

        public RuleResult Validate(IEnumerable<ILocationInfo> locationInfos)
        {
            // This counts the requested location infos, not the resolved locations; the rules
            // below compare this number with the report parts and the enabled elements.
            var actualLocationsCount = locationInfos.Count();
            this.actualLocations = this.workbookClient.LocationManager.GetLocations(locationInfos);
            // The document and sheet are looked up again in Execute from the workbook's current
            // document id and active sheet.
            var document = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
            var worksheetClient = this.workbookClient.GetActiveWorksheetClient();
            var currentSheet = document?.GetSheet(worksheetClient.GetSheetId());

            // Without a document or a sheet there is nothing to group, so this case reports the
            // same no-or-multiple-elements message that the element rules use.
            if (currentSheet == null)
            {
                return new RuleResult { ErrorMessage = Strings.CreateGroupsNoOrMultipleElementsError, IsValid = false };
            }

            // GetReportParts stops at the first location lacking a report part, so a list shorter
            // than the location count is what makes NoElementsBusinessRule fail below.
            this.reportParts = GetReportParts(this.actualLocations, currentSheet);

            IBusinessRule selectionRule = new RowColumnSelectionRule(locationInfos);
            IBusinessRule noElementRule = new NoElementsBusinessRule(actualLocationsCount, this.reportParts);

            // In the first batch, the selection shape and one report part per location must hold
            // before element identities are read from those parts.
            RuleResult result = WarnForFailedBusinessRule(new[] { selectionRule, noElementRule });
            if (!result.IsValid)
            {
                return result;
            }

            // After rule evaluation, partition lists between disabled leaves and enabled leaves
            this.enabledElements = GetReportElementIdentities(this.reportParts);
            var enabledElementsCount = this.enabledElements.Count();

            // Each location must yield exactly one enabled element; for example, 3 selected rows
            // whose criteria give 4 enabled elements fail here. The first batch already required
            // at least one location, so passing this rule also means enabledElements is non-empty,
            // which the calls to First below rely on.
            IBusinessRule numberOfElementsAndLocationsRule = new MultipleElementsPerLocationRule(actualLocationsCount, enabledElementsCount);
            IBusinessRule contiguousLocationsRule = new ContiguousLocationsRule(locationInfos, Strings.CreateGroupsNoncontiguousRowsOrColumnsError, false);
            IBusinessRule duplicateElementsRule = new DuplicateElementsRule(this.enabledElements);
            IBusinessRule locationsInExistingGroupRule = new LocationsInReportGroupRule(document, currentSheet.Id, this.actualLocations, Strings.CreateGroupsExistingGroupLocationError);
            IBusinessRule timeElementRule = new TimeElementRule(this.enabledElements);
            IBusinessRule unsupportedElementRule = new UnsupportedElementsRule(this.enabledElements, this.elementsProvider);

            // The rules run in this order and only the first failing result is returned;
            // selectionRule is evaluated again as part of this batch.
            result = WarnForFailedBusinessRule(
                    new[]
                    {
                        numberOfElementsAndLocationsRule,
                        selectionRule,
                        contiguousLocationsRule,
                        duplicateElementsRule,
                        locationsInExistingGroupRule,
                        timeElementRule,
                        unsupportedElementRule
                    });

            // After rule evaluation, figure out which elements to create an element-range on
            if (!result.IsValid)
            {
                return result;
            }

            // Disabled elements are the siblings of the selection, under the common parent, that
            // were not selected.
            this.disabledElements = this.GetDisabledElements(this.enabledElements);
            // UnsupportedElementsRule has shown that every element is known and shares one parent,
            // so the first element's parent stands for the whole selection.
            this.parentEntity = this.elementsProvider.GetNode(
                    this.enabledElements.First()).Parent.Value.Id;

            return new RuleResult
            {
                IsValid = true,
                ErrorMessage = string.Empty
            };
        }

        public void Execute()
        {
            var document = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
            var worksheetClient = this.workbookClient.GetActiveWorksheetClient();
            var currentSheet = document?.GetSheet(worksheetClient.GetSheetId());
            var reportSheetDefinition = currentSheet?.GetDefinition<ReportSheetDefinition>();

            // If the selected locations already carry a hierarchy, the user must confirm its
            // removal; Cancel returns before anything is changed and no group is created.
            if (this.reportHierarchyService.ContainsHierarchy(reportSheetDefinition, this.actualLocations))
            {
                if (!this.workbookClient.DialogClient.GetOkCancelInput(Strings.RemoveHierarchyMessage))
                {
                    return;
                }

                // The hierarchy is removed first, so the group is created only after it is gone
                // from these locations.
                this.reportHierarchyService.RemoveHierarchy(document, currentSheet, this.actualLocations);
            }

            // Every input here comes from the fields that Validate filled in.
            var action = new CreateReportGroupAction(
                    this.workbookClient,
                    this.documentManager,
                    this.dataInstance,
                    this.parentEntity,
                    this.enabledElements,
                    this.disabledElements,
                    this.reportParts);

            action.Execute();
        }

        /// <summary>
        /// This returns report parts in location order. The loop breaks at the first location with
        /// no report part, so later locations are not looked at and the list ends up shorter than
        /// the location count.
        /// </summary>
        private static List<ReportPart> GetReportParts(IEnumerable<Location> locations, Sheet sheet)
        {
            var results = new List<ReportPart>();
            foreach (var location in locations)
            {
                var report = sheet.GetReportPart(location);
                if (report == null)
                {
                    break;
                }

                results.Add(report);
            }

            return results;
        }

        private IEnumerable<ReportElementIdentity> GetDisabledElements(IEnumerable<ReportElementIdentity> elements)
        {
            // Only the first element's parent is consulted; Validate calls this only after
            // UnsupportedElementsRule has confirmed that all elements share that parent.
            var parent = this.elementsProvider.GetNode(elements.First()).Parent;

            // Children whose id is not a ReportElementIdentity become null through the as cast and
            // are filtered out below.
            IEnumerable<ReportElementIdentity> children = parent.Children.Select(x => x.Value.Id as ReportElementIdentity);

            // The query is deferred, so it is evaluated each time the result is enumerated. For
            // example, a parent with children A, B and C and a selection of B gives A and C.
            return children.Where(x => x != null && !elements.Contains(x));
        }

        private List<ReportElementIdentity> GetReportElementIdentities(IEnumerable<ReportPart> reportParts)
        {
            var elementIdentities = new List<ReportElementIdentity> { };
            foreach (var part in reportParts)
            {
                // Only elements passing the Enabled filter are collected. Identities from all
                // parts are concatenated, so a duplicate across parts stays in the list for
                // DuplicateElementsRule to catch.
                var identities = part.Criteria
                        .GetElementIdentities(this.dataInstance, ReportElementFilterOptions.Enabled);
                elementIdentities.AddRange(identities);
            }

            return elementIdentities;
        }

        /// <summary>
        /// This evaluates rules in order and returns the first failing result. If all pass it
        /// returns the last rule's result, and an empty rule list yields a valid result with an
        /// empty message.
        /// </summary>
        private static RuleResult WarnForFailedBusinessRule(IEnumerable<IBusinessRule> rules)
        {
            var ruleResult = new RuleResult
            {
                IsValid = true,
                ErrorMessage = string.Empty
            };
            foreach (var businessRule in rules)
            {
                ruleResult = businessRule.IsValid();
                if (!ruleResult.IsValid)
                {
                    break;
                }
            }

            return ruleResult;
        }

        /// <summary>
        /// Ensures that exactly one element is selected for each location.
        /// </summary>
        private sealed class MultipleElementsPerLocationRule : IBusinessRule
        {
            private readonly int totalLocationsCount;
            private readonly int totalElementsCount;
            public MultipleElementsPerLocationRule(
                int totalLocationsCount,
                int totalElementsCount)
            {
                this.totalLocationsCount = totalLocationsCount;
                this.totalElementsCount = totalElementsCount;
            }

            public RuleResult IsValid()
            {
                string errorMessage = null;

                // Any mismatch, more or fewer elements than locations, fails the rule; validity is
                // then derived from whether a message was set.
                if (this.totalElementsCount != this.totalLocationsCount)
                {
                    errorMessage = Strings.CreateGroupsNoOrMultipleElementsError;
                }

                bool isValid = errorMessage.IsNullOrEmpty();

                return new RuleResult
                {
                    IsValid = isValid,
                    ErrorMessage = errorMessage
                };
            }
        }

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
                // The rule fails on zero locations, a null part list, or a part count that differs
                // from the location count. For example, 3 locations where the second has no report
                // part give 1 part, and 1 differs from 3.
                if (this.locationsCount == 0 || this.reportParts == null || this.reportParts.Count() != this.locationsCount)
                {
                    return new RuleResult
                    {
                        IsValid = false,
                        ErrorMessage = Strings.CreateGroupsNoOrMultipleElementsError
                    };
                }

                return new RuleResult
                {
                    IsValid = true,
                    ErrorMessage = string.Empty
                };
            }
        }

        /// <summary>
        /// A rule checking to see if all elements are direct sibling members of one another i.e. same parent.
        /// </summary>
        private sealed class UnsupportedElementsRule : IBusinessRule
        {
            private readonly IEnumerable<ReportElementIdentity> reportElementIdentities;
            private readonly IReportElementResultProvider reportElementResultProvider;

            public UnsupportedElementsRule(
                IEnumerable<ReportElementIdentity> reportElementIdentities,
                IReportElementResultProvider elementsProvider)
            {
                this.reportElementIdentities = reportElementIdentities;
                this.reportElementResultProvider = elementsProvider;
            }

            /// <summary>
            /// Checks to see if all elements in the report element identities are known and have the same parent node.
            /// </summary>
            public RuleResult IsValid()
            {
                // The first element's parent becomes the reference, and every later parent must
                // equal it; an empty identity list passes.
                ReportElementNode lastParentNode = null;
                var errorMessage = string.Empty;
                var isValid = true;

                foreach (var reportElementIdentity in this.reportElementIdentities)
                {
                    var node = this.reportElementResultProvider.GetNode(reportElementIdentity);
                    // An identity the provider cannot resolve fails the rule with the
                    // unknown-elements message before any parent comparison.
                    if (node == null)
                    {
                        isValid = false;
                        errorMessage = Strings.CreateGroupsUnknownElementsError;
                        break;
                    }

                    var parentNode = node.Parent;

                    if (lastParentNode == null)
                    {
                        lastParentNode = parentNode;
                    }
                    else if (lastParentNode != parentNode)
                    {
                        errorMessage = Strings.CreateGroupsSiblingError;
                        isValid = false;
                        break;
                    }
                }

                return new RuleResult
                {
                    IsValid = isValid,
                    ErrorMessage = errorMessage
                };
            }
        }

        /// <summary>
        /// Ensure that you have not selected any time elements.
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
                var errorMessage = string.Empty;

                foreach (var identity in this.reportElementIdentities)
                {
                    // Element types that cannot be grouped fail with the same time-element message
                    // as calendar identities.
                    if (!identity.ElementType.CanGroup)
                    {
                        errorMessage = Strings.CreateGroupsTimeElementError;
                        break;
                    }

                    EntityIdentity entityIdentity = identity;
                    // Calendar-based identities are rejected even when their element type reports
                    // that it can group.
                    if (entityIdentity is ReportingCalendarElementTypeIdentity || entityIdentity is CalendarElementIdentity)
                    {
                        errorMessage = Strings.CreateGroupsTimeElementError;
                        break;
                    }
                }

                return new RuleResult
                {
                    IsValid = errorMessage.IsNullOrEmpty(),
                    ErrorMessage = errorMessage
                };
            }
        }
    }
}
