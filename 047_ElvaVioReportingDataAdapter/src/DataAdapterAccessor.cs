using System.Collections.Generic;
using System.Collections.Concurrent;

using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A class that loads and stores data adapters by ID.
    /// </summary>
    public sealed class DataAdapterAccessor : IDataAdapterAccessor
    {
        /// <summary>
        /// Adapters are cached per ID, and an entry is replaced when a later connection is not
        /// compatible with it.
        /// </summary>
        private readonly ConcurrentDictionary<int, DataAdapter> adapterLookup = new ConcurrentDictionary<int, DataAdapter>();
        /// <summary>
        /// Settings providers are created once per ID and kept; CleanUp does not clear them.
        /// </summary>
        private readonly ConcurrentDictionary<int, ISettingsProvider> settingsProviderLookup = new ConcurrentDictionary<int, ISettingsProvider>();
        private readonly IDataAdapterSettingsProviderFactory adapterSettingsProviderFactory;
        private readonly DataAdapterDefinitionProvider adapterDefinitionProvider;
        private readonly IDataAdapterLoader adapterLoader;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterAccessor"/> class.
        /// </summary>
        /// <param name="adapterSettingsProviderFactory">The data adapter settings provider factory.</param>
        /// <param name="adapterLoader">The data adapter loader.</param>
        public DataAdapterAccessor(
            IDataAdapterSettingsProviderFactory adapterSettingsProviderFactory,
            IDataAdapterLoader adapterLoader)
        {
            this.adapterSettingsProviderFactory = Throw.IfNull(adapterSettingsProviderFactory, nameof(adapterSettingsProviderFactory));
            this.adapterLoader = Throw.IfNull(adapterLoader, nameof(adapterLoader));

            this.adapterDefinitionProvider = new DataAdapterDefinitionProvider(adapterLoader);
        }

        /// <summary>
        /// Gets a data adapter by ID.
        /// </summary>
        /// <param name="adapterId">The data adapter ID.</param>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="suppressCreateException">If <see langword="true"/> exceptions are not thrown if the adapter cannot be loaded. If <see langword="false"/> exceptions will be propagated.</param>
        /// <returns>The data adapter.</returns>
        public DataAdapter GetAdapter(int adapterId, ConnectionInfo connectionInfo, bool suppressCreateException)
        {
            // If the value exist we need to check if we have the current connection info, because it might have changed.
            // Otherwise we should create a new instance with that connection info.
            if (this.adapterLookup.TryGetValue(adapterId, out DataAdapter result) &&
                result.IsConnectionCompatible(connectionInfo))
            {
                // A cached adapter is reused only while it accepts the requested connection.
                return result;
            }

            try
            {
                // GetOrAdd may run the factory more than once under contention, but only one
                // provider is stored per ID.
                var adapterSettingsProvider = this.settingsProviderLookup.GetOrAdd(
                    adapterId,
                    id => this.adapterSettingsProviderFactory.CreateSettingsProvider(id));

                // The connection is completed from the adapter definition when it is missing or
                // has no data source.
                if (connectionInfo?.DataSourceUri == null)
                {
                    connectionInfo = this.adapterDefinitionProvider.CreateConnectionInfo(adapterId, connectionInfo, adapterSettingsProvider);
                }

                result = this.adapterLoader.CreateInstance(connectionInfo, adapterId, adapterSettingsProvider);
                // Concurrent calls can each create an adapter here; the last one written wins the
                // cache slot.
                adapterLookup[adapterId] = result;
            }
            catch (DataAdapterException e)
            {
                // Only DataAdapterException is caught; other exceptions always propagate whatever
                // the suppress flag says.
                Logger.LogException(e, $"Failed to load adapter ID {adapterId}");

                if (!suppressCreateException)
                {
                    throw;
                }

                // When failures are suppressed the caller gets null, not an adapter, and nothing
                // is cached.
                return null;
            }

            return result;
        }

        /// <summary>
        /// Gets the IDs of the available data adapters, if none are available, an empty collection is returned.
        /// </summary>
        /// <returns>A collection of all data adapter IDs.</returns>
        public IEnumerable<int> GetAvailableAdapterIds()
        {
            return this.adapterLoader.GetAvailableAdapterIds();
        }

        /// <summary>
        /// Gets the settings provider for the data adapter specified.
        /// </summary>
        /// <param name="adapterId">The data adapter ID.</param>
        /// <returns>The settings provider.</returns>
        public ISettingsProvider GetSettingsProvider(int adapterId)
        {
            // This shares the cache that GetAdapter uses, so both return the same provider for an
            // ID.
            return this.settingsProviderLookup.GetOrAdd(
                adapterId,
                this.adapterSettingsProviderFactory.CreateSettingsProvider);
        }

        /// <summary>
        /// Clean up any resources we are holding.
        /// </summary>
        public void CleanUp()
        {
            // Only adapters are dropped; settings providers survive, so the next load reuses them.
            this.adapterLookup.Clear();
        }
    }
}
