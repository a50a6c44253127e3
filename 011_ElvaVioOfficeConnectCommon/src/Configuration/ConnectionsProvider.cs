namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;
    using System.Linq;
    using ElvaVio.Common;
    using ElvaVio.Connection;

    /// <summary>
    /// A connection info collection provider.
    /// </summary>
    public class ConnectionsProvider : IConnectionsProvider
    {
        /// <summary>
        /// This store is required and holds the user's edited connections.
        /// </summary>
        private readonly IConnectionConfigurationStore persistedConnectionStore;
        /// <summary>
        /// This store is optional. When it is null, GetConnections only returns the persisted set.
        /// </summary>
        private readonly IConnectionConfigurationStore seededConnectionStore;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionsProvider"/> class.
        /// </summary>
        /// <param name="persistedConnectionStore">Connection configuration store for persisted (edited) connections.</param>
        /// <param name="seededConnectionStore">Connection configuration store for seeded (newly added) connections (optional).
        /// The connections from the seeded store will be added to the already existing ones in the persisted store. </param>
        public ConnectionsProvider(IConnectionConfigurationStore persistedConnectionStore, IConnectionConfigurationStore seededConnectionStore)
        {
            this.persistedConnectionStore = persistedConnectionStore ?? throw new ArgumentNullException(nameof(persistedConnectionStore));
            this.seededConnectionStore = seededConnectionStore;
        }

        /// <summary>
        /// Gets the connections.
        /// </summary>
        /// <returns>A <see cref="ConnectionInfoCollection"/>.</returns>
        public ConnectionInfoCollection GetConnections()
        {
            // ****************************************************************************
            // *** Attention! If you implement a storage for connections different from the *** 
            // *** Xml or using different method for detecting update, please re-evaluate  ***
            // *** the implementation in this method and in the XmlFileConnectionConfigurationStore class
            // ****************************************************************************

            // 1. First see if there are connections persisted in configuration (located in user profile, might have been modified by User, etc.)                
            var userConnections = this.persistedConnectionStore.LoadConnections();

            // With no persisted file, MinValue makes the seeded store return everything it has.
            var userConnectionsLastUpdate = userConnections?.LastModified ?? DateTime.MinValue;

            // 2. Now, check if there are any new Seeded Connections beyond any persisted (user) connection configuration                
            var seededConnections = this.seededConnectionStore?.LoadConnections(userConnectionsLastUpdate);

            // 3. Now, merge persisted (user) connections with seeded connections
            if (seededConnections != null)
            {
                // if persisted connections are empty, use the seeded ones
                if (userConnections.IsNullOrEmpty())
                {
                    // The seeded collection becomes the user's collection and is saved below.
                    userConnections = seededConnections;
                }
                else
                {
                    // We have both persisted (User) and seeded connections; need to merge them.
                    // Synchronize() method will take care of any duplications (i.e. use persisted (user)  if the connection matches in both sources) and secure the uniqueness of the combined collection
                    userConnections.Synchronize(seededConnections, this.seededConnectionStore.RemoveUnmanagedConnections);
                }

                // 3a. If there has been any changes to persisted (user) or seeded connections, persist the merged ones                
                this.SaveConnections(userConnections);
            }

            // Callers always get a collection, never null.
            userConnections = userConnections ?? new ConnectionInfoCollection();

            // This is a second save, so local edits are persisted even when no seeded data
            // arrived.
            if (userConnections.HasBeenModified) 
            {
                this.SaveConnections(userConnections);
            }

            // 4. Return the newly merged configurations
            return userConnections;
        }

        /// <summary>
        /// Persists the specified connections to a repository, for example file system or database, of persisted (user) profile connections.
        /// </summary>
        /// <param name="connections">The connections to persist/save.</param>
        public void SaveConnections(ConnectionInfoCollection connections)
        {
            if (connections is null)
            {
                throw new ArgumentNullException(nameof(connections));
            }

            // An empty collection is still written and replaces the file.
            this.persistedConnectionStore.SaveConnections(connections);
        }
    }
}
