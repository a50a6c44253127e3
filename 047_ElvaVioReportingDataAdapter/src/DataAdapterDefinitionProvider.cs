namespace ElvaVio.Reporting.DataAdapter
{
    using ElvaVio.Common;
    using ElvaVio.Connection;
    using ElvaVio.Reporting.Common;
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// Sets up connectionless adapter instances for execution against for managed dependency loading.
    /// </summary>
    public class DataAdapterDefinitionProvider : IDataAdapterDefinitionProvider
    {
        private readonly IDataAdapterLoader adapterLoader;

        /// <summary>
        /// The cache is static, so it is shared by every provider instance and every loader; the
        /// first loader to create an adapter ID owns that entry for the process. Lazy protects
        /// creating the dictionary; the TryGetValue and Add calls on it run under a lock on it.
        /// </summary>
        private static readonly Lazy<Dictionary<int, DataAdapter>> connectionlessAdapters = new Lazy<Dictionary<int, DataAdapter>>();

        private static Lazy<DataAdapterDefinitionProvider> instance;

        /// <summary>
        /// Initializes the instance of the <see cref="DataAdapterDefinitionProvider"/>.
        /// </summary>
        /// <param name="adapterLoader">The <see cref="IDataAdapterLoader"/>.</param>
        public static void InitializeInstance(IDataAdapterLoader adapterLoader)
        {
            // Calling this again replaces the Lazy, so Instance then builds a new provider with
            // the new loader. Adapters cached through the old loader stay in the shared static
            // dictionary.
            instance = new Lazy<DataAdapterDefinitionProvider>(
                () =>
                {
                    return new DataAdapterDefinitionProvider(adapterLoader);
                });
        }

        /// <summary>
        /// Gets an instance of the <see cref="DataAdapterDefinitionProvider"/> which allows these methods to be called in a non-static context.
        /// </summary>
        public static DataAdapterDefinitionProvider Instance
        {
            get
            {
                // Throws NullReferenceException if InitializeInstance has not been called, because
                // the field starts out null.
                return instance.Value;
            }
        }

        /// <summary>
        /// Constructs a <see cref="DataAdapterDefinitionProvider"/>.
        /// </summary>
        /// <param name="adapterLoader">The <see cref="IDataAdapterLoader"/> to load connectionless adapter instances with.</param>
        public DataAdapterDefinitionProvider(IDataAdapterLoader adapterLoader)
        {
            Throw.IfNull(adapterLoader, nameof(adapterLoader));

            this.adapterLoader = adapterLoader;
        }

        /// <summary>
        /// Creates a <see cref="ConnectionInfo"/>.
        /// </summary>
        /// <param name="adapterId">The ID of the adapter to use.</param>
        /// <param name="connectionInfo">The existing <see cref="ConnectionInfo"/>.</param>
        /// <param name="settingsProvider">The <see cref="ISettingsProvider"/> to initialize the <see cref="DataAdapter"/> with.</param>
        public ConnectionInfo CreateConnectionInfo(int adapterId, ConnectionInfo connectionInfo, ISettingsProvider settingsProvider)
        {
            return this.Execute(
                adapterId,
                settingsProvider,
                d => connectionInfo != null ? d.CreateConnectionInfo(connectionInfo) : d.CreateConnectionInfo(),
                ex => new DataAdapterException("An error occurred attempting to obtain a ConnectionInfo from the adapter.", ex));
        }

        /// <summary>
        /// Overload for <see cref="DataAdapter.CreateConnectionInfo()"/>.
        /// </summary>
        /// <param name="adapterId">The ID of the adapter to use.</param>
        /// <param name="settingsProvider">The <see cref="ISettingsProvider"/> to initialize the <see cref="DataAdapter"/> with.</param>
        public ConnectionInfo CreateConnectionInfo(int adapterId, ISettingsProvider settingsProvider)
        {
            return this.CreateConnectionInfo(adapterId, null, settingsProvider);
        }

        /// <summary>
        /// Creates an <see cref="Identity"/>.
        /// </summary>
        /// <param name="adapterId">The ID of the adapter to use.</param>
        /// <param name="element">The <see cref="XElement"/> from which to create the identity.</param>
        public Identity CreateIdentity(int adapterId, XElement element)
        {
            // The null check runs before Execute, so a null element surfaces as an unwrapped
            // ArgumentNullException and not as an IdentityCreationException.
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return this.Execute(
                adapterId,
                d => d.CreateIdentity(element),
                ex => new IdentityCreationException(Strings.IdentityCreationExceptionMessage, ex));
        }

        /// <summary>
        /// Returns the title of the <see cref="DataAdapter"/>.
        /// </summary>
        /// <param name="adapterId">The ID of the adapter to use.</param>
        public string GetAdapterTitle(int adapterId)
        {
            // FormattableString.Invariant keeps the adapter ID in the message free of
            // culture-specific number formatting.
            return this.Execute(
                adapterId,
                d => d.GetAdapterTitle(),
                ex => new DataAdapterException(FormattableString.Invariant($"An error occurred attempting to obtain the title for adapter {adapterId}."), ex));
        }

        /// <summary>
        /// Returns the data source name of the <see cref="DataAdapter"/>.
        /// </summary>
        /// <param name="adapterId">The ID of the adapter to use.</param>
        public string GetDataSourceName(int adapterId)
        {
            return this.Execute(
                adapterId,
                d => d.GetDataSourceName(),
                ex => new DataAdapterException(FormattableString.Invariant($"An error occurred attempting to obtain the data source name for adapter {adapterId}."), ex));
        }

        /// <summary>
        /// Returns the login providers of the <see cref="DataAdapter"/>.
        /// </summary>
        /// <param name="adapterId">The ID of the adapter to use.</param>
        /// <param name="settingsProvider">The <see cref="ISettingsProvider"/> to initialize the <see cref="DataAdapter"/> with.</param>
        public IEnumerable<LoginProvider> GetLoginProviders(int adapterId, ISettingsProvider settingsProvider)
        {
            return this.Execute(
                adapterId,
                settingsProvider,
                d => d.GetLoginProviders(),
                ex => new DataAdapterException(FormattableString.Invariant($"An error occurred attempting to obtain login providers for adapter {adapterId}."), ex));
        }

        /// <summary>
        /// Gets the report settings of the <see cref="DataAdapter"/>.
        /// </summary>
        /// <param name="adapterId">The ID of the adapter to use.</param>
        public IReportSettings GetReportSettings(int adapterId)
        {
            return this.Execute(
                adapterId,
                d => d.GetReportSettings(),
                ex => new DataAdapterException(FormattableString.Invariant($"An error occurred obtaining report settings for adapter {adapterId}."), ex));
        }

        /// <summary>
        /// Gets all product features supported by the <see cref="DataAdapter"/>.
        /// </summary>
        /// <param name="adapterId">The ID of the adapter to use.</param>
        public ProductFeatures GetSupportedFeatures(int adapterId)
        {
            // Reading the property goes through Execute as well, so a load failure is still
            // wrapped in DataAdapterException.
            return this.Execute(
                adapterId,
                d => d.SupportedFeatures,
                ex => new DataAdapterException(FormattableString.Invariant($"An error occurred attempting to get all product features supported for adapter {adapterId}."), ex));
        }

        /// <summary>
        /// Gets the <see cref="DataSourceLoggingInfo"/> supported by the <see cref="DataAdapter"/>.
        /// </summary>
        /// <param name="adapterId">The ID of the adapter to use.</param>
        /// <param name="connectionInfo">The <see cref="ConnectionInfo"/> of the request.</param>
        /// <param name="credential">The <see cref="ICredential"/> of the request.</param>
        /// <param name="additionalLogInfo">Additional log info supported by the request.</param>
        /// <param name="minimumLevel">The minimum log level from configuration.</param>
        public DataSourceLoggingInfo GetLoggingDataSourceInfo(int adapterId, ConnectionInfo connectionInfo, ICredential credential, IEnumerable<KeyValuePair<string, string>> additionalLogInfo, LogLevel minimumLevel)
        {
            return this.Execute(
                adapterId,
                d => d.GetLoggingDataSourceInfo(connectionInfo, credential, additionalLogInfo, minimumLevel),
                ex => new DataAdapterException(FormattableString.Invariant($"An error occurred attempting to get the tenant from a connection for adapter {adapterId}."), ex));
        }

        /// <summary>
        /// Gets the <see cref="CoordinateAction"/>s supported by the <see cref="DataAdapter"/>.
        /// </summary>
        /// <param name="adapterId">The ID of the adapter to use.</param>
        public IEnumerable<CoordinateAction> GetSupportedCoordinateActions(int adapterId)
        {
            return this.Execute(
                adapterId,
                d => d.GetSupportedCoordinateActions(),
                ex => new DataAdapterException(FormattableString.Invariant($"An error occurred attempting to get the supported coordinate actions for adapter {adapterId}."), ex));
        }

        #region Private methods

        private DataAdapter GetConnectionlessAdapterInstance(int adapterId, ISettingsProvider settingsProvider)
        {
            // Negative IDs are rejected before the cache is touched. Zero is accepted and cached
            // like any other ID.
            Throw.IfNegative(adapterId, nameof(adapterId));

            // The lookup and the Add run under one lock, so only one instance is created per ID.
            DataAdapter adapter;
            lock (connectionlessAdapters.Value)
            {
                if (!connectionlessAdapters.Value.TryGetValue(adapterId, out adapter))
                {
                    // The settings provider given here is the one passed on the first request for this
                    // ID. For calls that go through the overload without settings, it is null.
                    adapter = this.adapterLoader.CreateDefinitionOnlyInstance(adapterId, settingsProvider);

                    connectionlessAdapters.Value.Add(adapterId, adapter);
                }
            }

            // Only the first non-null settings provider sticks to a cached adapter. Later callers
            // that pass a different provider still get the adapter set up with the earlier one,
            // and passing null never clears it.
            if (settingsProvider != null && adapter.SettingsProvider == null)
            {
                adapter.SettingsProvider = settingsProvider;
            }

            return adapter;
        }

        /// <summary>
        /// Executes a given function against a connectionless adapter instance.
        /// </summary>
        /// <typeparam name="T">The value type of the function to execute.</typeparam>
        /// <typeparam name="TException">The type of exception to throw, if an exception occurs.</typeparam>
        /// <param name="adapterId">The ID of the adapter to execute against.</param>
        /// <param name="action">The function to execute.</param>
        /// <param name="exception">A function to translate exceptions thrown while executing the function into different exception types.</param>
        private T Execute<T, TException>(int adapterId, Func<DataAdapter, T> action, Func<Exception, TException> exception) where TException : Exception
        {
            return this.Execute(adapterId, null, action, exception);
        }

        /// <summary>
        /// Executes a given function against a connectionless adapter instance.
        /// </summary>
        /// <typeparam name="T">The value type of the function to execute.</typeparam>
        /// <typeparam name="TException">The type of exception to throw, if an exception occurs.</typeparam>
        /// <param name="adapterId">The ID of the adapter to execute against.</param>
        /// <param name="settingsProvider">The <see cref="ISettingsProvider"/> to initialize the <see cref="DataAdapter"/> with.</param>
        /// <param name="action">The function to execute.</param>
        /// <param name="exception">A function to translate exceptions thrown while executing the function into different exception types.</param>
        private T Execute<T, TException>(int adapterId, ISettingsProvider settingsProvider, Func<DataAdapter, T> action, Func<Exception, TException> exception) where TException : Exception
        {
            // The adapter lookup runs inside the executor delegate, so a failure in loading or
            // creating the adapter is translated by the same exception factory as a failure inside
            // the action.
            return DataAdapterExecutor.Execute(() => {
                var adapter = this.GetConnectionlessAdapterInstance(adapterId, settingsProvider);

                return action(adapter);
            }, exception);
        }

        #endregion Private methods
    }
}
