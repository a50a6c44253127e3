using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Provides access to instances of data adapter implementations.
    /// </summary>
    public interface IDataAdapterAccessor
    {
        /// <summary>
        /// Returns the list of all data adapters available.
        /// </summary>
        /// <returns>The list of available data adapters.</returns>
        IEnumerable<int> GetAvailableAdapterIds();

        /// <summary>
        /// Gets an instance of a data adapter of the specified type.
        /// </summary>
        /// <param name="adapterId">The unique identifier of the adapter.</param>
        /// <param name="connectionInfo">The connection parameters for the adapter data source.</param>
        /// <param name="suppressCreateException">Determines whether a failure is allowed to cause an exception or
        /// return null instead. This does not suppress constructors of types it loads that may also throw
        /// exceptions.</param>
        /// <returns>The instance representing a data adapter instance.</returns>
        /// <remarks>
        /// Client code should not call this method directly. Use <see cref="IDataAdapterLoader.CreateInstance(ConnectionInfo, int, ISettingsProvider)"/>
        /// instead.
        /// </remarks>
        DataAdapter GetAdapter(
            int adapterId, ConnectionInfo connectionInfo, bool suppressCreateException);

        /// <summary>
        /// Gets the settings provider to be used by the specified adapter.
        /// </summary>
        /// <remarks>
        /// Client code should not call this method directly. Use <see cref="IDataAdapterLoader.CreateInstance(ConnectionInfo, int, ISettingsProvider)"/>
        /// instead.
        /// </remarks>
        ISettingsProvider GetSettingsProvider(int adapterId);

        /// <summary>
        /// Tells all remaining adapters to cleanup.
        /// </summary>
        void CleanUp();
    }
}
