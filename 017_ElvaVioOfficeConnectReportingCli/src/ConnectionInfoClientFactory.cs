/*
 * Builds ReportingConnectionInfoClient instances from either a seeded connection store or a ready
 * connections provider. The store overload wraps the store in a provider and delegates to the
 * other overload. That overload combines the provider with the factory's adapter definitions,
 * settings provider factory, shared settings and the data adapter id.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients;

public class ConnectionInfoClientFactory
{
    private readonly IDataAdapterDefinitionProvider adapterDefinitionProvider;
    private readonly IDataAdapterSettingsProviderFactory settingsProviderFactory;
    private readonly ISharedSettingsClient sharedSettingsClient;

    public ConnectionInfoClientFactory(
        IDataAdapterDefinitionProvider adapterDefinitionProvider,
        IDataAdapterSettingsProviderFactory settingsProviderFactory,
        ISharedSettingsClient sharedSettingsClient)
    {
        this.adapterDefinitionProvider = Throw.IfNull(adapterDefinitionProvider, nameof(adapterDefinitionProvider));
        this.settingsProviderFactory = settingsProviderFactory;
        this.sharedSettingsClient = sharedSettingsClient;
    }

    public IConnectionInfoClient Create(IConnectionConfigurationStore seededConnectionStore)
    {
        var connectionsProvider = ConnectionsProviderFactory.Create(seededConnectionStore);
        return this.Create(connectionsProvider);
    }

    public IConnectionInfoClient Create(IConnectionsProvider connectionsProvider)
    {
        // The data adapter id is read from the ConfigurationInfo singleton on each call, so each
        // client gets whatever value it holds at that moment.
        return new ReportingConnectionInfoClient(
            this.adapterDefinitionProvider,
            ConfigurationInfo.Instance.DataAdapterId,
            connectionsProvider,
            this.settingsProviderFactory,
            this.sharedSettingsClient);
    }
}
