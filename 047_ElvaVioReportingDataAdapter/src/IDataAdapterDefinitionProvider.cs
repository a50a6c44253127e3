using System.Collections.Generic;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Centralizes the process of getting information about a data adapter entity by a string identifier.
    /// </summary>
    /// <remarks>
    /// All clients POSSIBLY OUTSIDE THE DATA ADAPTER
    /// ASSEMBLY should use:
    /// <see cref="DataAdapterDefinitionProvider" /> instead of an instance of this interface type
    /// directly, as the underlying implementation type may have changed to a more specific type
    /// by the time your code runs.
    /// 
    /// Code INSIDE THE DATA ADAPTER ASSEMBLIES
    /// should use:
    /// <see cref="DataAdapter.DefinitionProvider" /> instead of an instance of this interface
    /// type directly, as the underlying implementation type may have changed to a more specific
    /// type by the time your code runs.
    /// </remarks>
    public interface IDataAdapterDefinitionProvider
    {
        /// <summary>
        /// Creates a <see cref="ConnectionInfo" /> instance assigned the
        /// scope of the entity type.
        /// </summary>
        /// <param name="adapterId">The category of the entity to create.</param>
        /// <param name="settingsProvider">The settings provider for the data adapter.</param>
        /// <returns>A newly created and initialized <see cref="ConnectionInfo" /> instance.</returns>
        ConnectionInfo CreateConnectionInfo(int adapterId, ISettingsProvider settingsProvider);

        /// <summary>
        /// Creates a <see cref="ConnectionInfo" /> instance assigned the
        /// scope of the entity type.
        /// </summary>
        /// <param name="adapterId">The category of the entity to create.</param>
        /// <param name="connectionInfo">The base connection info to use to initialize the new instance.</param>
        /// <param name="settingsProvider">The settings provider to be used in populating the
        /// return value object.</param>
        /// <returns>A cloned and rescoped <see cref="ConnectionInfo" /> instance.</returns>
        ConnectionInfo CreateConnectionInfo(int adapterId,
            ConnectionInfo connectionInfo, ISettingsProvider settingsProvider);

        /// <summary>
        /// Creates an <see cref="Identity" /> of the specified entity type.
        /// </summary>
        /// <param name="adapterId">The category of the entity.</param>
        /// <param name="element">The element to convert to an identity.</param>
        /// <returns>The newly created <see cref="Identity" />.</returns>
        Identity CreateIdentity(int adapterId, XElement element);

        /// <summary>
        /// Gets the title of the Data Adapter we are using.
        /// </summary>
        /// <param name="adapterId">The identifier for the DataAdapter that provides the title.</param>
        /// <returns>The <see cref="string" /> that is the name for the DataAdapter type. A fallback is available
        /// in the <see cref="AdapterId.Fallback"/> type.</returns>
        string GetAdapterTitle(int adapterId);

        /// <summary>Gets the name of the data sources that this library connects to.</summary>
        /// <param name="adapterId">The desired <see cref="IDataAdapterDefinitionProvider"/> identifier.</param>
        /// <returns>The name of the data source.</returns>
        string GetDataSourceName(int adapterId);

        /// <summary>Gets the login providers provided by the implementation of this data adapter.</summary>
        /// <returns>A set of distinct login providers reachable by the current client.</returns>
        IEnumerable<LoginProvider> GetLoginProviders(int adapterId, ISettingsProvider settingsProvider);

        /// <summary>
        /// Gets an instance of the report settings specific to this Data Adapter.
        /// </summary>
        /// <remarks>
        /// <para>In effect, settings are ideally a Flyweight of a sort. They are not expected to know
        /// the set of settings in use anymore than they know what data will be queried. Each
        /// setting object is effectively a self-contained data object. It is expected to be
        /// converted into a sparse data set when required (such as when creating an
        /// <see cref="QueryContext" />).</para>
        /// 
        /// <para>Because some instances may be loaded but unused, it is best if the instance of settings
        /// return by this object relies fully on lazy instantiation of values.</para>
        /// </remarks>
        /// <returns>The IReportSettings instance appropriate for this Data Adapter.</returns>
        IReportSettings GetReportSettings(int adapterId);

        /// <summary>Gets the features that are supported by this adapter.</summary>
        ProductFeatures GetSupportedFeatures(int adapterId);

        /// <summary>Gets the data source information that should be recorded in the application log</summary>
        /// <param name="adapterId">The desired adapter identifier.</param>
        /// <param name="connectionInfo">The connection information for logging.</param>
        /// <param name="credential">The credentials being used to login.</param>
        /// <param name="additionalLogInfo">Any additional information that hasn't been provided elsewhere.</param>
        /// <param name="minimumLevel">The minimum log level to use to fetch log data.</param>
        /// <returns>The data source logging information.</returns>
        DataSourceLoggingInfo GetLoggingDataSourceInfo(int adapterId, ConnectionInfo connectionInfo, ICredential credential,
            IEnumerable<KeyValuePair<string, string>> additionalLogInfo, LogLevel minimumLevel);

        /// <summary>Gets the coordinate actions, if any, supported by a specific data adapter.</summary>
        IEnumerable<CoordinateAction> GetSupportedCoordinateActions(int adapterId);
    }
}
