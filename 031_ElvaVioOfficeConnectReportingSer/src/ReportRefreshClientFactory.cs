/*
 * Builds ReportRefreshClient instances. The factory holds the session-wide dependencies given to
 * its constructor. On each CreateAsync call it asks dataAccessClient for a new element access,
 * calendar element access and calendar info provider, then combines them with the stored
 * dependencies and the caller's progress client.
 */
using System;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Services.Hosted;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Services.Bridge
{
    public class ReportRefreshClientFactory
    {
        private readonly IDataAccessClient dataAccessClient;
        private readonly ICredentialProvider credentialProvider;
        private readonly IGetConnectionInfoClient connectionInfoClient;
        private readonly IDataAdapterAccessor adapterAccessor;
        private readonly IDocumentEventInvoker documentEventInvoker;
        private readonly IDataAdapterActionExecuter actionExecuter;

        public ReportRefreshClientFactory(IDataAccessClient dataAccessClient,
                                          ICredentialProvider credentialProvider,
                                          IGetConnectionInfoClient connectionInfoClient,
                                          IDataAdapterAccessor adapterAccessor,
                                          IDataAdapterActionExecuter actionExecuter,
                                          IDocumentEventInvoker documentEventInvoker)
        {
            this.dataAccessClient = dataAccessClient.IfNull("dataAccessClient");
            this.credentialProvider = credentialProvider.IfNull("credentialProvider");
            this.connectionInfoClient = connectionInfoClient.IfNull("connectionInfoClient");
            this.adapterAccessor = adapterAccessor.IfNull("adapterAccessor");
            this.documentEventInvoker = documentEventInvoker.IfNull("documentEventInvoker");
            // actionExecuter is stored without an IfNull check here. It is checked later, when
            // CreateAsync passes it to the ReportRefreshClient constructor.
            this.actionExecuter = actionExecuter;
        }

        /// <summary>
        /// The three creations are awaited one after another, in this order. Every call returns a
        /// separate client with its own accessors, and the progress client is chosen per call, so
        /// each refresh can report progress to a different target.
        /// </summary>
        public async Task<ReportRefreshClient> CreateAsync(IProgressClient progressClient)
        {
            IReportElementAccess elementAccess = await dataAccessClient.CreateElementAccessAsync().ConfigureAwait(false);

            ICalendarElementAccessAsync calendarElementAccess = await dataAccessClient.CreateCalendarElementAccessAsync().ConfigureAwait(false);

            ICalendarInfoProviderAsync calendarInfoProvider = await dataAccessClient.CreateCalendarInfoProviderAsync().ConfigureAwait(false);

            // StructureUpdater is left null, so the client refreshes without dynamic expansion
            // unless the caller sets that property before enumerating Refresh.
            return new ReportRefreshClient(elementAccess, calendarElementAccess, calendarInfoProvider, credentialProvider, connectionInfoClient, adapterAccessor, actionExecuter, documentEventInvoker, progressClient);
        }
    }
}
