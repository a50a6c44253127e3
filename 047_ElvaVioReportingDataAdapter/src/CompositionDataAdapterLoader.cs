using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Composition data adapter loader.
    /// </summary>
    public class CompositionDataAdapterLoader : IDataAdapterLoader
    {
        /// <summary>
        /// Creates an instance of a data adapter identified by data adapter ID.
        /// </summary>
        /// <param name="dataAdapterId">The data adapter ID.</param>
        /// <param name="settingsProvider">The settings provider.</param>
        /// <returns>The data adapter.</returns>
        public DataAdapter CreateDefinitionOnlyInstance(int dataAdapterId, ISettingsProvider settingsProvider)
        {
            // A null connection is passed, so the adapter is initialized without a data source and
            // is meant for reading its definition only.
            return LoadAdapter(null, null, dataAdapterId, settingsProvider);
        }

        /// <summary>
        /// Creates an instance of a data adapter identified by data adapter ID.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="dataAdapterId">The data adapter ID.</param>
        /// <param name="settingsProvider">The settings provider.</param>
        /// <returns>The data adapter.</returns>
        public DataAdapter CreateInstance(ConnectionInfo connectionInfo, int dataAdapterId, ISettingsProvider settingsProvider)
        {
            // This overload has no credential, yet it still insists on a connection.
            Throw.IfNull(connectionInfo, nameof(connectionInfo));

            return LoadAdapter(null, connectionInfo, dataAdapterId, settingsProvider);
        }

        /// <summary>
        /// Creates an instance of a data adapter identified by data adapter ID.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="dataAdapterId">The data adapter ID.</param>
        /// <param name="settingsProvider">The settings provider.</param>
        /// <returns>The data adapter.</returns>
        public DataAdapter CreateInstance(ICredential credential, ConnectionInfo connectionInfo, int dataAdapterId, ISettingsProvider settingsProvider)
        {
            // Both the credential and the connection must be present; only the definition-only
            // path passes nulls through.
            Throw.IfNull(credential, nameof(credential));
            Throw.IfNull(connectionInfo, nameof(connectionInfo));

            return LoadAdapter(credential, connectionInfo, dataAdapterId, settingsProvider);
        }

        /// <summary>
        /// Loads a data adapter by ID and initializes it.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="dataAdapterId">The data adapter unique ID.</param>
        /// <param name="settingsProvider">The settings provider.</param>
        /// <returns>A data adapter initialized.</returns>
        private static DataAdapter LoadAdapter(ICredential credential, ConnectionInfo connectionInfo, int dataAdapterId, ISettingsProvider settingsProvider)
        {
            // A negative ID is rejected before any composition work happens; zero is still
            // allowed.
            Throw.IfNegative(dataAdapterId, nameof(dataAdapterId));

            // A new wrapper per call means a new catalog and container each time, so the plug-ins
            // are rescanned on every load.
            var wrapper = new CompositionContainerWrapper();
            var adapter = wrapper.GetDataAdapter(dataAdapterId);

            // The credential is set before Initialize so that initialization can use it.
            adapter.Credential = credential;
            adapter.Initialize(connectionInfo, settingsProvider);

            return adapter;
        }

        /// <summary>
        /// Gets the IDs of the available data adapters, if none are available, an empty collection is returned.
        /// </summary>
        /// <returns>A collection of all data adapter IDs.</returns>
        public IEnumerable<int> GetAvailableAdapterIds()
        {
            var wrapper = new CompositionContainerWrapper();
            // This materializes every adapter just to read its ID, so each adapter's constructor
            // runs.
            return wrapper.GetDataAdapters().Select(d => d.Id);
        }
    }
}
