namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;
    using ElvaVio.Connection;

    /// <summary>
    /// Connection info provider used to manage persistence of connection configuration.
    /// </summary>
    public interface IConnectionConfigurationStore
    {
        /// <summary>
        /// Gets a value indicating whether any unmanaged (not listed in the config store) connections in the collection (for example, connections of the user profile store) should be removed (when the collection is being synchronized)
        /// </summary>
        bool RemoveUnmanagedConnections { get; }

        /// <summary>
        /// Gets the connections.
        /// </summary>
        /// <returns>A <see cref="ConnectionInfoCollection"/>.</returns>
        ConnectionInfoCollection LoadConnections();

        /// <summary>
        /// Gets the connections.
        /// </summary>
        /// <param name="lastUpdatedDate">A date on or after which we only need to retrieve connections that have been updated</param>
        /// <returns>A <see cref="ConnectionInfoCollection"/>.</returns>
        ConnectionInfoCollection LoadConnections(DateTime lastUpdatedDate);

        /// <summary>
        /// Saves the current state of connections to the store
        /// </summary>
        /// <param name="connections">The collection of connections to persist.</param>
        void SaveConnections(ConnectionInfoCollection connections);
    }
}
