/*
 * Refreshes a report document's data and returns the results as an asynchronous stream.
 * ReportRefreshClient first gets the session's connection info and a credential for the document's
 * data adapter. It then updates the workbook's location caches for the requested scope. Only after
 * that does it hand everything to a ReportRefreshService built in the constructor, and it yields
 * each of that service's results unchanged. No work starts until the caller begins enumerating.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Hosted;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services.Client;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services.Bridge
{
    public class ReportRefreshClient : IReportRefreshClient
    {
        private readonly ICredentialProvider credentialProvider;
        private readonly ReportRefreshService refreshService;
        private readonly IGetConnectionInfoClient connectionInfoClient;
        private readonly IDocumentEventInvoker documentEventInvoker;
        private readonly IProgressClient progressClient;

        public ReportRefreshClient(IReportElementAccess elementAccess,
                                   ICalendarElementAccessAsync calendarElementAccess,
                                   ICalendarInfoProviderAsync calendarInfoProvider,
                                   ICredentialProvider credentialProvider,
                                   IGetConnectionInfoClient connectionInfoClient,
                                   IDataAdapterAccessor adapterAccessor,
                                   IDataAdapterActionExecuter actionExecuter,
                                   IDocumentEventInvoker documentEventInvoker,
                                   IProgressClient progressClient)
        {
            this.credentialProvider = credentialProvider.IfNull("credentialProvider");

            // The data adapter, element access and calendar services are not kept as fields; they
            // go straight into the refresh service, which does the per-report work, so one service
            // instance serves every Refresh call on this client.
            refreshService = new ReportRefreshService(
                adapterAccessor.IfNull("adapterAccessor"),
                actionExecuter.IfNull("actionExecuter"),
                elementAccess.IfNull("elementAccess"),
                calendarElementAccess.IfNull("calendarElementAccess"),
                calendarInfoProvider.IfNull("calendarInfoProvider"));
            this.connectionInfoClient = connectionInfoClient.IfNull("connectionInfoClient");
            this.documentEventInvoker = documentEventInvoker.IfNull("documentEventInvoker");
            this.progressClient = progressClient.IfNull("progressClient");
        }

        /// <summary>
        /// Gets or sets the updater that creates the rows and columns of dynamic hierarchies during
        /// the refresh (set for a dynamic expansion); none when null.
        /// </summary>
        public IReportStructureUpdater StructureUpdater { get; set; }

        /// <summary>
        /// With EnumeratorCancellation, a token the caller supplies through WithCancellation is
        /// combined with this parameter. The same token is also passed to RefreshDocument and to
        /// its enumeration, so cancelling stops both this loop and the inner one.
        /// </summary>
        public async IAsyncEnumerable<IReportResult> Refresh(Document document,
                                                             ReportScope scope,
                                                             ILocationManagerAsync locationManager,
                                                             WorkbookRuntimeInfo workbookInfo,
                                                             [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // These checks run on the first MoveNextAsync, not when Refresh is called, because an
            // async iterator's body starts only when enumeration begins.
            document.IfNull("document");
            scope.IfNull("scope");
            locationManager.IfNull("locationManager");
            workbookInfo.IfNull("workbookInfo");
            
            // The definition's instance info supplies the DataAdapterId that selects which
            // credential is requested below.
            ReportDocumentDefinition documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            ReportInstanceInfo instanceInfo = documentDefinition.InstanceInfo;

            // Gets the ConnectionInfo of this session
            ConnectionInfo connectionInfo = await connectionInfoClient.GetConnectionInfoAsync().ConfigureAwait(false);
            
            var accessTokenResult = await credentialProvider.GetCredentialAsync(instanceInfo.DataAdapterId, connectionInfo).ConfigureAwait(false);
            
            ICredential accessToken = accessTokenResult.Credential;

            // Without connection info or a credential the stream ends empty. No location cache is
            // updated and no report runs, so the caller sees zero results rather than an
            // exception.
            if (connectionInfo == null || accessToken == null)
            {
                yield break;
            }

            // Location caches are refreshed before any report runs, because RefreshDocument reads
            // locationCache; parts whose location no longer exists are deleted on the way.
            var updateLocationService = new Operations.UpdateLocationsService(locationManager, documentEventInvoker, document);
            // This await finishes before the first result is yielded, so parts without a location
            // are already deleted even if the caller stops after one result.
            LocationCacheCollection locationCache = await updateLocationService.UpdateAndGetLocationCachesAsync(workbookInfo.Name, scope, deletePartsWithoutLocation: true).ConfigureAwait(false);

            await foreach (IReportResult result in refreshService.RefreshDocument(document, scope, locationManager, locationCache, workbookInfo, connectionInfo, accessToken, StructureUpdater, progressClient, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // Each result is passed on as soon as RefreshDocument produces it, with no
                // buffering.
                yield return result;
            }

        }
    }
}
