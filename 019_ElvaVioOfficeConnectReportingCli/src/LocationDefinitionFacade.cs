/*
 * Builds a tree of report content for the one selected location and carries out delete, view,
 * find/replace and calendar-switch actions on items chosen in that tree. Reads and deletes go to a
 * ReportContentProvider created in the constructor, and the tree itself comes from a builder that
 * the instance owns. Asynchronous provider calls are blocked on, so every public method returns
 * only after the work is done. Calendar switching finds the current workbook's document through
 * the document manager. It then asks a relativity service whether the switch is allowed and may
 * prompt the user before switching.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    internal class LocationDefinitionFacade : ILocationDefinitionFacade
    {
        private readonly DataSession dataSession;
        private readonly ReportContentTreeBuilder reportContentTreeHelper;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IWorkbookClient workbookClient;
        private readonly OfficeConnect.DocumentModel.Managers.DocumentManager documentManager;
        private readonly ILocationProvider locationProvider;
        private readonly IFindReplaceClient findReplaceClient;
        private readonly IReportContentHelper reportContentHelper;
        private readonly ReportContentProvider reportContentProvider;

        public LocationDefinitionFacade(ISpreadsheetApplicationClient applicationClient, IWorkbookClient workbookClient,
            IDataAccessClient dataAccessClient, DataSession dataSession, OfficeConnect.DocumentModel.Managers.DocumentManager documentManager,
            ILocationProvider locationProvider, IFindReplaceClient findReplaceClient, IReportContentHelper reportContentHelper,
            ISetValuesInfoProvider setValuesInfoProvider, ICriteriaAccessFactory factory)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.dataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));

            // One builder lives as long as the facade, so the per-section expanded state it
            // records carries over between repeated GetReportDefinitionTree calls.
            reportContentTreeHelper = new ReportContentTreeBuilder();
            this.locationProvider = locationProvider ?? throw new ArgumentNullException(nameof(locationProvider));
            this.findReplaceClient = findReplaceClient ?? throw new ArgumentNullException(nameof(findReplaceClient));
            this.reportContentHelper = reportContentHelper ?? throw new ArgumentNullException(nameof(reportContentHelper));
            // The remaining dependencies, plus the application's dialog client, go straight into
            // the provider that does the content reads and deletes.
            reportContentProvider = new ReportContentProvider(dataAccessClient, workbookClient, documentManager, locationProvider, applicationClient, setValuesInfoProvider, applicationClient.DialogClient, factory);
        }

        public ObservableCollection<TreeItem> GetReportDefinitionTree()
        {
            // EventCompleted is reached only on the path that returns a tree.
            TimingEventSource.Log.EventStarted(EventType.LocationDefinitionGetTree, string.Empty);

            // Blocks until the provider's asynchronous read finishes; a null result means there is
            // no content to show, and the caller gets null.
            var reportContentSections = reportContentProvider.GetReportContentSections().GetAwaiter().GetResult();
            if (reportContentSections == null )
            {
                return null;
            }

            var selectedLocations = locationProvider.GetSelectedLocations();
            // The tree is built for a single target identity, so zero or several selected
            // locations give null instead of a tree.
            if(!selectedLocations.HasOnlyOneItem())
            {
                return null;
            }

            var tree = reportContentTreeHelper.CreateTreeItems(reportContentSections, selectedLocations.First().TargetIdentity);

            TimingEventSource.Log.EventCompleted(EventType.LocationDefinitionGetTree, string.Empty);
            return tree;
        }

        public void Delete(ICollection<ReportContentTreeItem> items)
        {
            if (items.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty", nameof(items));
            }

            // Each tree item is converted back to a content item, and the provider deletes them
            // all in one blocking call.
            reportContentProvider.Delete(items.Select(i => i.ToReportContentItem())).GetAwaiter().GetResult();
        }

        public void View(ReportContentTreeItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Items that don't allow viewing are ignored without an error.
            if (!item.CanView)
            {
                return;
            }

            // Label definitions and suppressions each open their own view, while the three
            // criteria-related types share the selection properties view; any other type is only
            // logged.
            switch (item.ContentType)
            {
                case ContentType.LabelDefinition:
                    reportContentHelper.ShowLabelDefinitions();
                    break;
                case ContentType.Suppression:
                    reportContentHelper.ShowLabelSuppressions();
                    break;
                case ContentType.LabelCriteriaElement:
                case ContentType.LabelCriteria:
                case ContentType.HierarchyPair:
                    reportContentHelper.ShowSelectionProperties();
                    break;
                default:
                    Logger.WriteInformation("Location Definition Facade was given a report content tree item that wasn't supported: " + Enum.GetName(typeof(ContentType), item.ContentType));
                    break;
            }
        }

        public void Find(ICollection<ReportContentTreeItem> items, bool replace)
        {
            if (items.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty", nameof(items));
            }

            // Only LabelCriteriaGroup items count, for example two groups and one hierarchy pair
            // give two identities; an item whose Value isn't a ReportElementIdentity becomes null
            // through the "as" cast.
            var targetIdentities = items
               .Where(i => i.ContentType == ContentType.LabelCriteriaGroup)
               .Select(i => i.Value as ReportElementIdentity);

            // With no group items among the selection, no dialog is shown.
            if (targetIdentities.IsNullOrEmpty())
            {
                return;
            }

            // The dialog is scoped to this workbook's identity, and the replace flag picks its
            // mode.
            findReplaceClient.ShowDialog(workbookClient.Identity, replace ? FindReplaceViewMode.Replace : FindReplaceViewMode.Find, targetIdentities);
        }

        public void SwitchCalendar(ICollection<ReportContentTreeItem> items, bool toRelative)
        {
            if (items.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(items));
            }

            var document = GetDocument();
            var reportDocument = document.GetDefinition<ReportDocumentDefinition>();
            if (reportDocument == null)
            {
                throw new InvalidOperationException("A document doesn't exist to perform the switch calendar operation on.");
            }

            var reportGroupUserClient = new ReportGroupUserClient();
            // Keeps only LabelCriteriaGroup items whose Value is a CalendarElementIdentity and
            // drops the rest silently; the query is deferred and runs when the service enumerates
            // it.
            var calendarIdentities = items
                .Where(i => i.ContentType == ContentType.LabelCriteriaGroup)
                .Select(i => i.Value)
                .OfType<CalendarElementIdentity>();

            // FirstOrDefault passes null to the service when no location is selected.
            var service = new SwitchTimeElementRelativityService(calendarIdentities, locationProvider.GetSelectedLocations().FirstOrDefault(), toRelative, documentManager, dataSession, document, workbookClient, applicationClient.SettingsProvider);
            var result = service.CanSwitchTimeElementRelativity();

            var hasUserConsented = false;
            var response = BreakGroupPromptResponse.None;
            // Maps the check to consent: Ok and LocationTypesDontMatch proceed,
            // PrimaryElementsNotSelected shows a message and stops, and OutOfContext asks whether
            // to break the group; any other result leaves consent false.
            switch (result)
            {
                case CanSwitchTimeElementRelativityResult.LocationTypesDontMatch:
                    hasUserConsented = true;
                    break;
                case CanSwitchTimeElementRelativityResult.PrimaryElementsNotSelected:
                    reportGroupUserClient.ShowMessage(Strings.SwitchCalendarOnPrimaryElementOfGroupErrorMessage);
                    hasUserConsented = false;
                    break;
                case CanSwitchTimeElementRelativityResult.OutOfContext:
                    // Cancel aborts at once, None leaves consent as it was so nothing is switched,
                    // and any other answer gives consent and is later passed to
                    // SwitchTimeElements.
                    response = reportGroupUserClient.GetBreakGroupPromptResponse(Strings.SwitchCalendarWithinGroupPrompt);
                    if (response == BreakGroupPromptResponse.Cancel)
                    {
                        return;
                    }
                    if (response != BreakGroupPromptResponse.None)
                    {
                        hasUserConsented = true; //Only set this if it's true; don't set it to false here
                    }
                    break;
                case CanSwitchTimeElementRelativityResult.Ok:
                    hasUserConsented = true;
                    break;
            }

            // For results other than OutOfContext the response stays None, and that None is what
            // the service receives.
            if (!hasUserConsented || response == BreakGroupPromptResponse.Cancel)
            {
                return;
            }
            service.SwitchTimeElements(response);
        }

        /// <summary>
        /// Finds the current workbook's document by the id the workbook client reports.
        /// </summary>
        private OfficeConnect.DocumentModel.Document GetDocument() => documentManager.GetDocument(workbookClient.GetDocumentId());
    }
}
