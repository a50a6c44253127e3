using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using IExpansionFilter = ElvaVio.OfficeConnect.Reporting.DocumentModel.IExpansionFilter;
using SheetScope = ElvaVio.OfficeConnect.Reporting.DocumentModel.SheetScope;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Updates the dynamic hierarchies of a workbook's report during a refresh: the hierarchy service
    /// expands the dynamic roots in the refreshed scope, keeping the descendants that the refresh's
    /// expansion filter passes (those with data), and writes them to the grid.
    /// </summary>
    public class ReportStructureUpdater : IReportStructureUpdater
    {
        private readonly DocumentManager documentManager;
        private readonly ILocationManager locationManager;
        private readonly ISettingsProvider settingsProvider;
        private readonly DataSession session;
        private readonly IWorkbookClient workbookClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportStructureUpdater"/> class.
        /// </summary>
        public ReportStructureUpdater(DocumentManager documentManager, ILocationManager locationManager, ISettingsProvider settingsProvider, DataSession session, IWorkbookClient workbookClient)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
        }

        /// <inheritdoc />
        public Task<IReportStructureUpdateResult> UpdateStructure(ReportScope scope, ReportHierarchyScope hierarchyScope, IExpansionFilter expansionFilter, CancellationToken cancellationToken)
        {
            // A scope without dynamic roots is handed back unchanged.
            if (hierarchyScope == null || hierarchyScope.HierarchyRoots.Count == 0)
            {
                return Task.FromResult<IReportStructureUpdateResult>(new UpdateHierarchiesResult(scope, Enumerable.Empty<ReportMessage>()));
            }

            // The hierarchy scope is that of the batch's first sheet.
            SheetScope sheetScope = scope.SheetScopes.First();
            var hierarchyService = new ReportHierarchyService(documentManager, locationManager, settingsProvider, expansionFilter);
            UpdateHierarchiesResult result = hierarchyService.UpdateHierarchies(session, workbookClient, workbookClient.GetWorksheetClient(sheetScope.SheetId), new ReportScope(new[] { sheetScope }), ExpansionHierarchyType.Dynamic, hierarchyScope, cancellationToken);

            // The refresh maps its values onto the rows and columns the update inserted through a
            // new location cache of the sheet; the one made before the update does not know them.
            result.LocationCacheCollection = new LocationCacheCollection();
            result.LocationCacheCollection.AddCache(sheetScope.SheetId, locationManager.CreateCache());
            return Task.FromResult<IReportStructureUpdateResult>(result);
        }

        /// <inheritdoc />
        public ReportHierarchyScope GetRefreshHierarchyScope(SheetScope scope)
        {
            Document document = documentManager.GetDocument(workbookClient.GetDocumentId());
            return new ReportHierarchyService(documentManager, locationManager, settingsProvider).CreateHierarchyScope(session, document, workbookClient.FullName, document.GetSheet(scope.SheetId), scope, ExpansionHierarchyType.Dynamic);
        }
    }
}
