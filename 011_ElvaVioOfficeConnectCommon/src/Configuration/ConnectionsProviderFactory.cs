namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System.IO;

    /// <summary>
    /// A factory of connection providers.
    /// </summary>
    /// <remarks>Saves/gets connections from XML file.</remarks>
    public static class ConnectionsProviderFactory
    {
        /// <summary>
        /// connections.config lives in the company-level shared folder, not the product folder.
        /// </summary>
        private const string ConnectionsFileName = "connections.config";
        /// <summary>
        /// Computed once when the type is first used, which creates the shared folder on disk.
        /// </summary>
        private static readonly string defaultPersistedStoreXmlFilePath = Path.Combine(ProductInfo.SharedDataFolder, ConnectionsFileName);

        /// <summary>
        /// Creates a new connection provider.
        /// </summary>
        /// <remarks>Uses the default path to the persisted config XML file. This is the location in the user profile where the persisted (edited) connection collection is placed.</remarks>        
        /// <param name="seededConnectionStore">Connection configuration store for seeded (newly added) connections (optional).
        /// The connections from the seeded store will be added to the already existing ones in the persisted store. </param>
        /// <returns>A <see cref="IConnectionsProvider"/>.</returns>
        public static IConnectionsProvider Create(IConnectionConfigurationStore seededConnectionStore)
        {
            // Uses the default shared-folder path. The seeded store may be null.
            return Create(defaultPersistedStoreXmlFilePath, seededConnectionStore);
        }

        /// <summary>
        /// Creates a new connection provider.
        /// </summary>
        /// <param name="persistedStoreXmlFilePath">Path to the persisted (user) store of connections.</param>
        /// <param name="seededConnectionStore">Connection configuration store for seeded (newly added) connections (optional).
        /// The connections from the seeded store will be added to the already existing ones in the persisted store. </param>
        public static IConnectionsProvider Create(string persistedStoreXmlFilePath, IConnectionConfigurationStore seededConnectionStore)
        {
            // Always uses an XML file store for the persisted side. ConnectionsProvider's merge
            // logic depends on its LastModified handling.
            return new ConnectionsProvider(new XmlFileConnectionConfigurationStore(persistedStoreXmlFilePath), seededConnectionStore);
        }
    }
}
