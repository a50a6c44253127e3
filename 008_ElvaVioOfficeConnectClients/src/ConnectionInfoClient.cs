/*
 * Keeps one current connection in memory and chooses it from the connections provider's stored
 * list, using the last connection id and last login provider id held in shared settings.
 * Subclasses decide how a fresh connection is built and how properties are applied to a stored
 * one. GetConnection passes any stored match through that step before caching it. Every read or
 * change reloads the full list from the provider, and Remove and Update save the whole list back
 * afterward.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common.Configuration;

namespace ElvaVio.OfficeConnect.Clients
{
    /// <summary>
    /// Represents a client that handles connection info loaded and saved by the <see cref="ISharedSettingsClient"/>.
    /// </summary>
    public abstract class ConnectionInfoClient : IConnectionInfoClient, IGetConnectionInfoClient
    {
        private readonly ISharedSettingsClient sharedSettingsClient;
        /// <summary>
        /// Cached result of GetConnection. SetCurrentConnection and UpdateConnection replace it,
        /// and RemoveConnection does too when it removes the current one. It is reloaded only when
        /// it is null or the latest copy is requested.
        /// </summary>
        private ConnectionInfo currentConnectionInfo;
        private readonly IConnectionsProvider connectionsProvider;

        /// <summary>
        /// Create a connection with the given connection with all applicable properties loaded
        /// </summary>
        /// <param name="connection">Connection to clone</param>
        /// <returns>Copy of connection with properties loaded</returns>
        public abstract ConnectionInfo CreateConnectionWithPropertiesApplied(ConnectionInfo connection);

        /// <summary>
        /// Creates a new connection for initial setup
        /// </summary>
        /// <returns>A new connection</returns>
        protected abstract ConnectionInfo CreateNewConnectionInternal();

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionInfoClient"/> class.
        /// </summary>
        /// <param name="connectionsProvider">The provider to use for Connections are loaded.</param>
        /// <param name="sharedSettingsClient">The client to use for application level settings.</param>
        /// <exception cref="ArgumentNullException">
        /// The provider is null.-or-settingsClient is null
        /// </exception>
        protected ConnectionInfoClient(IConnectionsProvider connectionsProvider, ISharedSettingsClient sharedSettingsClient)
        {
            this.connectionsProvider = connectionsProvider ?? throw new ArgumentNullException(nameof(connectionsProvider));
            this.sharedSettingsClient = sharedSettingsClient ?? throw new ArgumentNullException(nameof(sharedSettingsClient));
        }

        /// <inheritdoc />
        public ConnectionInfo CreateNewConnection()
        {
            return CreateNewConnectionInternal();
        }

        /// <inheritdoc />
        public ConnectionInfo GetConnection()
        {
            return GetConnection(false);
        }

        /// <inheritdoc />
        public ConnectionInfo GetConnection(bool ensureLatest)
        {
            // Worked case: with a cached connection and ensureLatest false, nothing is loaded and
            // the cache is returned as is.
            if (currentConnectionInfo == null || ensureLatest)
            {
                var connections = LoadSharedConnections();
                ConnectionInfo connection = null;
                if (ensureLatest && currentConnectionInfo != null)
                {
                    // Refresh path: the stored copy with the cached connection's Id is preferred.
                    // An empty stored list keeps the cached connection, while a non-empty list
                    // without it falls through to the settings-based lookup.
                    connection = connections.FirstOrDefault(c => c.Id == currentConnectionInfo.Id);
                    if (connection == null && !connections.Any())
                    {
                        return currentConnectionInfo;
                    }
                }

                connection = connection ?? connections.FirstOrDefault(c => c.Id == sharedSettingsClient.LastConnectionId);
                // If the last-used Id also misses, a non-empty last provider Id picks the first
                // connection of that provider, compared ordinally. With no provider Id and an
                // empty last connection Id, the first stored connection is used.
                if (connection == null)
                {
                    if (!string.IsNullOrEmpty(sharedSettingsClient.LastLoginProviderId))
                    {
                        connection = connections.FirstOrDefault(c =>
                            c.LoginProviderId?.Equals(sharedSettingsClient.LastLoginProviderId, StringComparison.Ordinal) ?? false);
                    }
                    else if (sharedSettingsClient.LastConnectionId.IsEmpty())
                    {
                        // this is an empty guid. We are requesting blank instance
                        connection = connections.FirstOrDefault();
                    }
                }

                // Stored matches get properties applied by the subclass. When no match is found, a
                // new connection is created, including when a last provider Id is set but no
                // stored connection uses it.
                if (connection != null)
                {
                    connection = CreateConnectionWithPropertiesApplied(connection);
                }
                else
                {
                    connection = CreateNewConnection();
                }

                currentConnectionInfo = connection;
            }

            return currentConnectionInfo;
        }

        /// <inheritdoc />
        public ConnectionInfoCollection GetConnections()
        {
            return LoadSharedConnections();
        }

        /// <inheritdoc />
        public void RemoveConnection(ConnectionInfo connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            var connections = LoadSharedConnections();
            connections.Remove(connection.Id);
            // When the removed connection was current, the cache moves to the first remaining
            // entry as stored, with no properties applied, or to null when none remain. The shared
            // settings' last connection id is left as it was.
            if (currentConnectionInfo?.Id == connection.Id)
            {
                currentConnectionInfo = connections.FirstOrDefault();
            }

            SaveSharedConnections(connections);
        }

        /// <inheritdoc />
        public void SetCurrentConnection(ConnectionInfo connection, bool save)
        {
            currentConnectionInfo = connection;
            // The cache always changes, even to null. Settings are written only when asked, for a
            // non-null connection whose Id differs from the stored one, so repeated calls with the
            // same connection don't save again.
            if (save && connection != null && sharedSettingsClient.LastConnectionId != connection.Id)
            {
                sharedSettingsClient.LastConnectionId = connection.Id;
                sharedSettingsClient.Save();
            }
        }

        /// <inheritdoc />
        public void SetCurrentConnection(ConnectionInfo connection)
        {
            SetCurrentConnection(connection, true);
        }

        /// <inheritdoc />
        public void UpdateConnection(ConnectionInfo connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            var connections = LoadSharedConnections();
            // The connection is handed to the collection's Add and becomes current before the
            // whole list is saved.
            connections.Add(connection);
            currentConnectionInfo = connection;
            SaveSharedConnections(connections);
        }

        /// <inheritdoc />
        public Task<ConnectionInfo> GetConnectionInfoAsync()
        {
            // Runs synchronously and wraps the result in a completed task.
            return Task.FromResult(GetConnection());
        }

        private ConnectionInfoCollection LoadSharedConnections()
        {
            // No collection is cached here; each call asks the provider again.
            return connectionsProvider.GetConnections();
        }

        private void SaveSharedConnections(ConnectionInfoCollection connections)
        {
            connectionsProvider.SaveConnections(connections);
        }
    }
}
