/*
 * Computes writable coordinate information for the first sheet in a report scope. It loads the
 * report elements once, builds a report context that populates dynamic cells, builds a criteria
 * provider that caches for that sheet, and builds an element helper. It then runs
 * ReportWritingProcessor on the sheet and maps the result with CoordinateInfoMapper. The criteria
 * cache is cleared after mapping, and nothing here can be cancelled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using SheetScope = ElvaVio.OfficeConnect.Reporting.DocumentModel.SheetScope;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using CoordinateInfo = ElvaVio.Reporting.DataAdapter.CoordinateInfo;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Depends only on an instance data session and a location manager, both required to be
    /// non-null.
    /// </summary>
    public class WritableCoordinatesService : IWritableCoordinatesService
    {
        private readonly IInstanceDataAccess dataAccess;
        private readonly ILocationManager locationManager;

        public WritableCoordinatesService(IInstanceDataAccess session, ILocationManager locationManager)
        {
            this.dataAccess = Throw.IfNull(session, "session");
            this.locationManager = Throw.IfNull(locationManager, "locationManager");
        }

        /// <summary>
        /// Gets all coordinates for the sheets on a report.
        /// </summary>
        public async Task<SheetResult<CoordinateInfoResult>> GetWritableCoordinates(
            Document document,
            string bookName,
            ReportScope scope)
        {
            Throw.IfNull(document, "document");
            Throw.IfNull(scope, "scope");

            // Fetched once and shared by the element provider and the element helper, so both see
            // the same element set.
            ReportElementResult elementResult = this.dataAccess.GetElements();
            ReportDocumentDefinition report = document.GetDefinition<ReportDocumentDefinition>();
            // Only the first sheet scope is used; an empty SheetScopes makes First throw
            // InvalidOperationException.
            SheetScope sheetScope = scope.SheetScopes.First();
            var elementResultProvider = new ReportElementResultProvider(elementResult);
            // Default element identities are preloaded into the context; when there are no
            // defaults, nothing is preloaded.
            IEnumerable<ReportElementIdentity> preloadIdentities =
                elementResultProvider.Defaults?.Select(d => d.Id) ?? 
                Enumerable.Empty<ReportElementIdentity>();
            // PopulateDynamicCells asks the criteria provider to fill in dynamic cells while
            // resolving criteria.
            ReportContext reportContext = new ReportContext(this.dataAccess.DataInstance, elementResultProvider, preloadIdentities, elementResultProvider.HierarchyResult)
            {
                CriteriaProviderOptions = CriteriaProviderOptions.PopulateDynamicCells
            };
            CriteriaProvider criteriaProvider = new CriteriaProvider(bookName, report, this.locationManager, dataAccess.CalendarProvider, reportContext);
            // Caching is keyed by sheet id and is cleared with the same id once mapping ends.
            criteriaProvider.EnableCaching(sheetScope.SheetId);
            ReportElementHelper elementHelper = new ReportElementHelper(elementResult, this.dataAccess.DataInstance, this.dataAccess.CalendarProvider);

            // Update the default report context criteria with the current criteria for that report as it may be updated.
            reportContext.UpdateFromScope(sheetScope);

            ReportWritingProcessor writeProcessor = new ReportWritingProcessor(
                this.dataAccess,
                document,
                scope,
                this.dataAccess.CalendarProvider,
                elementHelper,
                bookName,
                sheetScope.SheetId);

            // Uses a fresh operation token and CancellationToken.None, so this run cannot be
            // cancelled from outside.
            SheetProcessingResult<CoordinateInfo> sheetResult = await writeProcessor.ProcessSheetAsync(scope.SheetScopes.First(), criteriaProvider, new DataAdapterOperationToken(), CancellationToken.None)
                .ConfigureAwait(false);

            CoordinateInfoMapper coordinatesMapper = new CoordinateInfoMapper(
                document,
                bookName,
                sheetScope.SheetId,
                dataAccess.DataInstance,
                reportContext.ElementResultProvider);

            // Uses the overload with no structure update result, so no update messages or sheet
            // offsets are applied.
            SheetResult<CoordinateInfoResult> results = await coordinatesMapper.MapResultsAsync(
                sheetResult.ReportSheetResult,
                sheetResult.Success,
                criteriaProvider,
                elementHelper,
                CancellationToken.None).ConfigureAwait(false);

            criteriaProvider.ClearCache(sheetScope.SheetId);

            return results;
        }
    }
}
