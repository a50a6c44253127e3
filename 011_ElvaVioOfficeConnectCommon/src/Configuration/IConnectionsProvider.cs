namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using ElvaVio.Common;
    using ElvaVio.Connection;

    /// <summary>
    /// Provides connection info collection.
    /// </summary>
    public interface IConnectionsProvider
    {
        /// <summary>
        /// Gets the connections.
        /// </summary>
        /// <returns>A <see cref="ConnectionInfoCollection"/>.</returns>
        /// <exception cref="ProductConfigurationException">Thrown if there is an exception while retrieving the connections..</exception>
        ConnectionInfoCollection GetConnections();

        /// <summary>
        /// Persists the specified connections to a repository, for example file system or database.
        /// </summary>
        /// <param name="connections">The connections to persist/save.</param>
        void SaveConnections(ConnectionInfoCollection connections);
    }
}
