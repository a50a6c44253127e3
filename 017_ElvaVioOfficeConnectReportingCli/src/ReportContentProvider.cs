/*
 * Gathers report content sections for a single selected cell and deletes report content items from
 * the workbook. Reading sections follows a fixed chain: document, selected locations, report
 * definition, resolved location, sheet. It then hands the report, sheet and location to a helper
 * that builds the sections, and any missing link yields null. Deleting resolves the selected
 * locations and asks the user, through dialogs, whether to break report groups or sheet
 * hierarchies. It then builds one composite action that removes hierarchies, groups and
 * per-content-type definitions, executes it and clears the content at the removed locations. Both
 * paths share the workbook client, the document manager and the location manager it exposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;
using ReportHierarchyService = ElvaVio.OfficeConnect.Reporting.Services.ReportHierarchyService;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Provides report content sections for the selected location and deletes report content items.
    /// </summary>
    public class ReportContentProvider : IReportContentProvider
    {
        /// <summary>
        /// Readonly but assigned twice when the second constructor runs: the chained constructor
        /// creates it first, then the second constructor replaces it.
        /// </summary>
        private readonly ReportContentSectionsHelper reportContentSectionHelper;
        private readonly IWorkbookClientAsync workbookClient;
        private readonly DocumentManager documentManager;
        private readonly ILocationProviderAsync locationProvider;
        private readonly IDataAccessClient dataAccessClient;
        private readonly IDialogClientAsync dialogClient;
        private readonly ISpreadsheetApplicationClientAsync applicationClient;
        private readonly ICriteriaAccessFactory criteriaAccessFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportContentProvider"/> class.
        /// </summary>
        /// <param name="dataAccessClient">Data access client instance.</param>
        /// <param name="workbookClient">Workbook client instance.</param>
        /// <param name="documentManager">Document manager instance.</param>
        /// <param name="locationProvider">Location provider instance.</param>
        /// <param name="applicationClient">Application client instance.</param>
        /// <param name="dialogClient">Dialog client instance.</param>
        /// <param name="criteriaAccessFactory">Instance of an object satisfying ICriteriaAccessFactory interface.</param>
        public ReportContentProvider(
            IDataAccessClient dataAccessClient,
            IWorkbookClientAsync workbookClient,
            DocumentManager documentManager,
            ILocationProviderAsync locationProvider,
            ISpreadsheetApplicationClientAsync applicationClient,
            IDialogClientAsync dialogClient,
            ICriteriaAccessFactory criteriaAccessFactory)
        {
            this.workbookClient = Throw.IfNull(workbookClient, "workbookClient");
            this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
            this.locationProvider = Throw.IfNull(locationProvider, nameof(locationProvider));
            this.dialogClient = Throw.IfNull(dialogClient, nameof(dialogClient));
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
            this.criteriaAccessFactory = Throw.IfNull(criteriaAccessFactory, nameof(criteriaAccessFactory));
            // Default helper without a set-values provider; the second constructor overwrites this
            // instance after chaining here.
            this.reportContentSectionHelper = new ReportContentSectionsHelper(dataAccessClient, this.workbookClient.LocationManagerAsync, this.criteriaAccessFactory);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportContentProvider"/> class.
        /// </summary>
        /// <param name="dataAccessClient">Data access client instance.</param>
        /// <param name="workbookClient">Workbook client instance.</param>
        /// <param name="documentManager">Document manager instance.</param>
        /// <param name="locationProvider">Location provider instance.</param>
        /// <param name="applicationClient">application client instance.</param>
        /// <param name="setValuesInfoProvider">Setvalues Info Provider</param>
        /// <param name="dialogClient">Dialog client instance.</param>
        /// <param name="criteriaAccessFactory">Instance of an object satisfying ICriteriaAccessFactory interface.</param>
        public ReportContentProvider(
            IDataAccessClient dataAccessClient,
            IWorkbookClientAsync workbookClient,
            DocumentManager documentManager,
            ILocationProviderAsync locationProvider,
            ISpreadsheetApplicationClientAsync applicationClient,
            ISetValuesInfoProvider setValuesInfoProvider,
            IDialogClientAsync dialogClient,
            ICriteriaAccessFactory criteriaAccessFactory)
            : this(dataAccessClient, workbookClient, documentManager, locationProvider, applicationClient, dialogClient, criteriaAccessFactory)
        {
            // The return value is discarded; the call only throws on null, before the helper is
            // replaced.
            Throw.IfNull(setValuesInfoProvider, nameof(setValuesInfoProvider));
            // Replaces the helper built by the chained constructor, so this overload's helper also
            // receives the set-values provider.
            this.reportContentSectionHelper = new ReportContentSectionsHelper(dataAccessClient, this.workbookClient.LocationManagerAsync, this.criteriaAccessFactory, setValuesInfoProvider);
        }

        /// <summary>
        /// Gets report content members for the location selected.
        /// </summary>
        /// <returns>An asynchronous task that resolves to report content members.</returns>
        public async Task<IEnumerable<ReportContentSection>> GetReportContentSections()
        {
            // Looked up by the workbook's document id; null when the document manager has no
            // document for that id.
            var document = await GetDocument().ConfigureAwait(false);
            if (document == null)
            {
                return null;
            }

            var locations = await locationProvider.GetSelectedLocationsAsync().ConfigureAwait(false);

            // Nothing selected means no sections, reported as null rather than an empty sequence.
            if (locations.IsNullOrEmpty())
            {
                return null;
            }

            var report = document.GetDefinition<ReportDocumentDefinition>();
            if (report == null)
            {
                return null;
            }

            // GetLocationAsync yields null unless exactly one location is selected and it has a
            // cell address, so multi-cell selections end here.
            var location = await GetLocationAsync(locations).ConfigureAwait(false);
            if (location == null)
            {
                return null;
            }

            var sheetKey = location.GetSheetInfo().SheetKey;
            // An empty sheet key skips the lookup and is treated the same as a sheet that is not
            // found.
            var sheet = sheetKey == Guid.Empty ? null : await document.GetSheetAsync(sheetKey).ConfigureAwait(false);
            if (sheet == null)
            {
                return null;
            }

            // A false result stops here, so CreateSections only runs after a successful SetContext
            // on the same helper instance.
            var setContextSuccess = await reportContentSectionHelper.SetContext(report, workbookClient, sheet, location).ConfigureAwait(false);
            if (!setContextSuccess)
            {
                return null;
            }

            return await reportContentSectionHelper.CreateSections().ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the items.
        /// </summary>
        /// <param name="items">The items to be deleted.</param>
        /// <returns>Async task.</returns>
        public async Task<IEnumerable<ReportMessage>> Delete(IEnumerable<ReportContentItem> items)
        {
            // Unlike GetReportContentSections, every early exit in this method returns an empty
            // array instead of null.
            var locations = await locationProvider.GetSelectedLocationsAsync().ConfigureAwait(false);

            if (locations.IsNullOrEmpty())
            {
                return Array.Empty<ReportMessage>();
            }

            // Turns the selected location infos into workbook locations; the rest of the deletion
            // works on these.
            var actualLocations = await workbookClient.LocationManagerAsync.GetLocationsAsync(locations).ConfigureAwait(false);

            if (actualLocations == null)
            {
                return Array.Empty<ReportMessage>();
            }

            // Fetched through the workbook client directly rather than through GetDocument's id
            // lookup.
            var document = await documentManager.GetDocumentAsync(workbookClient).ConfigureAwait(false);

            var breakGroups = false;
            var containsPrimaryElement = false;
            // Report groups found for the document and resolved locations; whether any exist
            // decides which dialogs are shown.
            var groups = ReportGroupInfo.GetReportGroupInfos(
                document,
                actualLocations);
            var hasGroups = groups.Any();
            if (hasGroups)
            {
                // Each item's Value is cast to ReportElementIdentity, so a Value of another type
                // throws InvalidCastException when the sequence is enumerated.
                containsPrimaryElement = GroupContainsPrimaryElement(groups, items.Select(i => i.Value).Cast<ReportElementIdentity>());
                if (containsPrimaryElement)
                {
                    // Deleting a group's primary element needs OK to break the groups; Cancel
                    // aborts without deleting anything.
                    breakGroups = await dialogClient.GetOkCancelInputAsync(Strings.RemoveGroupMessage).ConfigureAwait(false);

                    if (!breakGroups)
                    {
                        return Array.Empty<ReportMessage>();
                    }
                }
                else
                {
                    // Cancel (null) aborts. No sets breakGroups. Yes leaves it false, so the
                    // groups are kept and the secondary elements are removed from them.
                    var result = await dialogClient.GetYesNoCancelInputAsync(Strings.DeleteSecondaryElementMessage).ConfigureAwait(false);

                    if (!result.HasValue)
                    {
                        return Array.Empty<ReportMessage>();
                    }

                    if (!result.GetValueOrDefault())
                    {
                        breakGroups = true;
                    }
                }
            }

            // True only when groups exist, every deleted item is a secondary element, and the user
            // answered Yes. For example, groups present with no primary element and a Yes answer
            // gives true; a No answer gives false.
            var primaryElementsDeleted = hasGroups && !containsPrimaryElement && !breakGroups;
            if (primaryElementsDeleted)
            {
                var bookName = await workbookClient.GetNameAsync().ConfigureAwait(false);
                // Expands the target to every part of every group, so two groups of three parts
                // each give six locations in place of the original selection.
                var locationsToRefersh = groups.SelectMany(g => g.Group.Parts.Select(p => LocationHelper.GetLocationInfo(bookName, g.Sheet.Id, p.Location.LocationInfo)));
                actualLocations = await workbookClient.LocationManagerAsync.GetLocationsAsync(locationsToRefersh).ConfigureAwait(false);
            }

            var breakHierarchies = false;
            Sheet sheet = null;
            // Hierarchies are only checked when no groups are involved; otherwise sheet stays
            // null, which is harmless because breakHierarchies stays false too.
            if (!hasGroups)
            {
                // Uses the sheet of the first selected location, so a selection spanning sheets is
                // judged by its first one only.
                sheet = await document.GetSheetAsync(locations.First().GetSheetInfo().SheetKey).ConfigureAwait(false);

                var definition = sheet.GetDefinition<ReportSheetDefinition>();
                if (ReportHierarchyService.ContainsSheetHierarchy(definition, actualLocations))
                {
                    // Cancel leaves breakHierarchies false and the deletion still continues
                    // without hierarchy removal.
                    breakHierarchies = await dialogClient.GetOkCancelInputAsync(Strings.RemoveHierarchyMessage).ConfigureAwait(false);
                }
            }

            return await BuildAndExecuteActions(document, sheet, items, actualLocations, groups, breakGroups, breakHierarchies).ConfigureAwait(false);
        }

        /// <summary>
        /// Create an action to remove the definitions and execute.
        /// </summary>
        /// <param name="document">Spreadsheet document.</param>
        /// <param name="sheet">Spreadsheet sheet.</param>
        /// <param name="items">The items.</param>
        /// <param name="actualLocations">Location from request.</param>
        /// <param name="groups">Spreadsheet groups.</param>
        /// <param name="breakGroups">Break groups.</param>
        /// <param name="breakHierarchies">Break hierarchies.</param>
        /// <returns>An enumerable list of clear content messages.</returns>
        private async Task<IEnumerable<ReportMessage>> BuildAndExecuteActions(Document document, Sheet sheet, IEnumerable<ReportContentItem> items, IEnumerable<Location> actualLocations, IEnumerable<ReportGroupInfo> groups, bool breakGroups, bool breakHierarchies)
        {
            // Collects actions in order: hierarchy removal, group removal, then definition removal
            // per content type. Nothing runs until Build().ExecuteAsync().
            RemoveReportDefinitionCompositeActionBuilder compositeActionBuilder = new RemoveReportDefinitionCompositeActionBuilder();
            IEnumerable<ReportMessage> reportMessages = Array.Empty<ReportMessage>();

            if (breakHierarchies)
            {
                compositeActionBuilder.AddRemoveHierarchyAction(documentManager, workbookClient.LocationManagerAsync, document, sheet, actualLocations);
            }

            if (breakGroups)
            {
                compositeActionBuilder.AddRemoveReportGroupsAction(documentManager, document, groups);
            }

            // Fetched once and shared by the definition-removal actions of every content type.
            var dataInstance = await dataAccessClient.GetDataInstanceAsync().ConfigureAwait(false);
            // Items are grouped by ContentType so each type gets one removal call carrying all its
            // identities. Items of two types produce two calls.
            foreach (var contentGroup in items.GroupBy(i => i.ContentType))
            {
                IEnumerable<ReportElementIdentity> identities = contentGroup.Select(e => e.Value).Cast<ReportElementIdentity>();
                compositeActionBuilder.AddRemoveReportDefinitionActions(documentManager, document, workbookClient, dataInstance, actualLocations, contentGroup.Key, identities);
            }

            // All collected actions run as a single composite action.
            await compositeActionBuilder.Build().ExecuteAsync().ConfigureAwait(false);

            // Clearing runs only when the builder reports removed content locations; otherwise the
            // empty message array is returned.
            if (compositeActionBuilder.RemovedContentLocations.Any())
            {
                reportMessages = await ClearContentHelper.ClearContentAsync(applicationClient, workbookClient, document, compositeActionBuilder.RemovedContentLocations, documentManager).ConfigureAwait(false);
            }

            return reportMessages;
        }

        private async Task<Document> GetDocument()
        {
            // Only the id fetch is asynchronous; the document lookup itself is synchronous and may
            // return null.
            return documentManager.GetDocument(await workbookClient.GetDocumentIdAsync().ConfigureAwait(false));
        }

        private async Task<Location> GetLocationAsync(IEnumerable<ILocationInfo> locations)
        {
            // Zero or several selected locations both give null, as does a single location without
            // a cell address.
            var locationInfo = locations.HasOnlyOneItem() ? locations.First() : null;
            if (locationInfo == null || locationInfo.GetCellAddress().IsEmpty)
            {
                return null;
            }

            var location = await workbookClient.LocationManagerAsync.GetLocationAsync(locationInfo).ConfigureAwait(false);
            // When the resolved location has no sheet information, a new location is created from
            // the same info instead, passing false as the second argument.
            if (location.GetSheetInfo().IsEmpty)
            {
                location = await workbookClient.LocationManagerAsync.CreateLocationAsync(locationInfo, false).ConfigureAwait(false);
            }

            return location;
        }

        private static bool GroupContainsPrimaryElement(IEnumerable<ReportGroupInfo> groups, IEnumerable<ReportElementIdentity> identities)
        {
            foreach (var identity in identities)
            {
                foreach (var group in groups)
                {
                    // Returns on the first identity found in any group. Empty identities or empty
                    // groups give false.
                    if (group.Group.ContainsElement(identity))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
