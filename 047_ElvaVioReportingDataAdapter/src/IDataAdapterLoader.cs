using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Provides activation of data adapter instances.
    /// </summary>
    public interface IDataAdapterLoader
    {
        /// <summary>
        /// Returns the set if data adapter identifiers available for the current machine
        /// and installation.
        /// </summary>
        /// <returns>A collection of data adapter identifiers.</returns>
        IEnumerable<int> GetAvailableAdapterIds();

        /// <summary>
        /// Creates a Data Adapter using specific settings and the server-none credential.
        /// </summary>
        /// <param name="dataAdapterId">
        /// The unique identifier of the type of adapter to create.
        /// <see cref="IDataAdapter.Id" />
        /// </param>
        /// <param name="settingsProvider">Settings objects, if any, to initialize the new instance with.</param>
        /// <returns>The new DataAdapter, which is the default Supernova instance unless specified otherwise.</returns>
        /// <remarks>
        /// This method should only be used for data adapters designed to fetch definitions,
        /// for example <see cref="DataAdapterDefinitionProvider.GetLoginProviders(int, ISettingsProvider)"/>.
        /// </remarks>
        DataAdapter CreateDefinitionOnlyInstance(int dataAdapterId, ISettingsProvider settingsProvider);

        /// <summary>
        /// Creates a Data Adapter using specific settings and the server-none credential.
        /// </summary>
        /// <param name="connectionInfo">Information about the connection to be used by this instance.</param>
        /// <param name="dataAdapterId">
        /// The unique identifier of the type of adapter to create.
        /// <see cref="IDataAdapter.Id" />
        /// </param>
        /// <param name="settingsProvider">Settings objects, if any, to initialize the new instance with.</param>
        /// <returns>The new DataAdapter, which is the default Supernova instance unless specified otherwise.</returns>
        /// <remarks>
        /// This method should only be used for data adapters that do not require authentication,
        /// for example web service adapters that are designed to connect to External APIs via OAuth2 credentials.
        /// </remarks>
        DataAdapter CreateInstance(ConnectionInfo connectionInfo, int dataAdapterId, ISettingsProvider settingsProvider);

        /// <summary>
        /// Creates a Data Adapter using specific settings.
        /// </summary>
        /// <param name="credential">The credential to associate with the DataAdapter instance.</param>
        /// <param name="connectionInfo">Information about the connection to be used by this instance.</param>
        /// <param name="dataAdapterId">
        /// The unique identifier of the type of adapter to create.
        /// <see cref="IDataAdapter.Id" />
        /// </param>
        /// <param name="settingsProvider">Settings objects, if any, to initialize the new instance with.</param>
        /// <returns>A new instance of the IDataAdapter implementation with the specified identifier.</returns>
        /// <remarks> <see cref="IDataAdapter.SetContext" /> </remarks>
        DataAdapter CreateInstance(ICredential credential, ConnectionInfo connectionInfo, int dataAdapterId, 
            ISettingsProvider settingsProvider);
    }
}
