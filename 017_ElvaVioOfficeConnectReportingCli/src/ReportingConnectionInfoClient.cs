/*
 * Builds connection info for one data adapter. The constructor fixes the adapter id and creates a
 * settings provider for that id once, and both overrides pass these to the adapter definition
 * provider: one applies adapter properties to an existing connection, the other creates a new
 * connection.
 */
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public class ReportingConnectionInfoClient : ConnectionInfoClient
    {
        private readonly int dataAdapterId;
        private readonly ISettingsProvider adapterSettingsProvider;
        private readonly IDataAdapterDefinitionProvider adapterDefinitionProvider;
        public ReportingConnectionInfoClient(IDataAdapterDefinitionProvider adapterDefinitionProvider, 
            int dataAdapterId, IConnectionsProvider connectionsProvider, 
            IDataAdapterSettingsProviderFactory settingsProviderFactory, ISharedSettingsClient sharedSettingsClient) : base(connectionsProvider, sharedSettingsClient)
        {
            this.adapterDefinitionProvider = Throw.IfNull(adapterDefinitionProvider, nameof(adapterDefinitionProvider));
            this.dataAdapterId = dataAdapterId;
            // The settings provider is created once here from the factory for this adapter id, so
            // both overrides share the same instance.
            this.adapterSettingsProvider = Throw.IfNull(settingsProviderFactory, nameof(settingsProviderFactory))
                .CreateSettingsProvider(dataAdapterId);
        }

        public override ConnectionInfo CreateConnectionWithPropertiesApplied(ConnectionInfo connection)
        {
            // The result comes from the definition provider, not from the base class.
            return this.adapterDefinitionProvider.CreateConnectionInfo(dataAdapterId, connection, adapterSettingsProvider);
        }

        protected override ConnectionInfo CreateNewConnectionInternal()
        {
            return this.adapterDefinitionProvider.CreateConnectionInfo(dataAdapterId, adapterSettingsProvider);
        }
    }
}
