using System.Configuration;
using ElvaVio.Common;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Configuration;
using ElvaVio.Reporting.DataAdapter;
using Microsoft.Win32;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Windows
{
    /// <summary>
    /// Contains methods for initializing manager/client in Excel add-in back-end.
    /// </summary>
    public static class ClientInitialization
    {
        /// <summary>
        /// Whether the configuration manager has been initialized.
        /// </summary>
        private static bool isInitialized;

        /// <summary>
        /// Creates and returns a DataAdapterManager.
        /// </summary>
        /// <param name="loginViewClient">The login font ViewClient to use for UI calls.</param>
        /// <param name="settingsProvider">The settings provider to use for seed configuration</param>
        /// <param name="sharedSettingsClient">The client settings UI client.</param>
        /// <returns>A <see cref="DataAdapterManager"/> object.</returns>
        public static DataAdapterManager CreateDataAdapterManager(ILoginViewClient loginViewClient, ISettingsProvider settingsProvider, ISharedSettingsClient sharedSettingsClient, IAuthenticationStatusProvider authenticationStatusProvider)
        {
            // Checked first because it is only handed to the action executer at the end, where a
            // null would otherwise surface late and far from this call.
            Throw.IfNull(authenticationStatusProvider, nameof(authenticationStatusProvider));
            IDataStore credentialStore = new RegistryDataStore("SOFTWARE\\ElvaVio", ApplicationRegistry.Entry.Credential);
            IDataStore lastActiveStore = new RegistryDataStore("SOFTWARE\\ElvaVio", ApplicationRegistry.Entry.LastActive);

            IDialogClient dialogClient = new DialogClient();
            // Reads settingsProvider before any null check, so a null provider throws here even
            // though the configuration lookup itself tolerates null.
            DataAdapterSettingsProviderFactory settingsProviderFactory = new DataAdapterSettingsProviderFactory(GetSettingsProviderConfiguration(settingsProvider), settingsProvider.GetValuePairs());
            // The definition provider instance must be initialized before the connection-info and
            // login factories below read DataAdapterDefinitionProvider.Instance.
            DataAdapterDefinitionProvider.InitializeInstance(new CompositionDataAdapterLoader());

            // Connection info is built from seeded connections stored in the registry under the
            // default seeded path.
            IConnectionInfoClient connectionInfoClient = new ConnectionInfoClientFactory(DataAdapterDefinitionProvider.Instance, settingsProviderFactory, sharedSettingsClient).Create(new RegistryConnectionConfigurationStore(ApplicationRegistry.DefaultSeededConnectionsRegistryKeyPath));
            LoginClientFactory loginClientFactory = new LoginClientFactory(DataAdapterDefinitionProvider.Instance, settingsProviderFactory, loginViewClient);
            DataAdapterClient dataAdapterClient = new DataAdapterClient(loginClientFactory, dialogClient, connectionInfoClient, sharedSettingsClient);
            // Credentials and the last-active entry live in two separate registry values under the
            // same key, and stored sessions pass through DataProtection.
            SharedSessionService sharedSessionService = new SharedSessionService(credentialStore, lastActiveStore, new DataProtection());

            CredentialProvider credentialProvider = new CredentialProvider(loginClientFactory, connectionInfoClient, sharedSessionService, sharedSettingsClient);

            // The same session service and data adapter client are shared by the manager and the
            // action executer, so session state stays consistent between them.
            return new DataAdapterManager(dataAdapterClient, DataAdapterDefinitionProvider.Instance, sharedSessionService, new DataAdapterAccessor(settingsProviderFactory, new CompositionDataAdapterLoader()), new DataAdapterActionExecuter(credentialProvider, sharedSessionService, dataAdapterClient, authenticationStatusProvider));
        }

        /// <summary>
        /// Initializes the configuration.
        /// </summary>
        /// <param name="settingsProvider">The settings provider to use.</param>
        /// <param name="logSource">The source log enables clients to log against their specific sources - used while reporting to event viewer.</param>
        /// <param name="eventLogCategory">The event log category, specified based upon the product (excel - 1, etc.).</param>
        public static void InitializeConfiguration(ISettingsProvider settingsProvider, string logSource, short eventLogCategory)
        {
            // The guard flag is set before initialization runs, so if any step below throws, later
            // calls still return early and never retry.
            Throw.IfNull(settingsProvider, nameof(settingsProvider));
            if (isInitialized)
            {
                return;
            }

            isInitialized = true;
            // Configuration must be initialized first because the registry initialization reads
            // AppNameSuffix from ConfigurationInfo.Instance.
            ConfigurationInfo.InitializeConfiguration(settingsProvider);
            ApplicationRegistry.Initialize(ProductIdentity.Excel, ConfigurationInfo.Instance.AppNameSuffix);

            // Logging starts last because its trace level is read from the registry initialized
            // above.
            LoggerInitializer.Initialize(logSource, eventLogCategory, ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.TraceLevel));
        }

        /// <summary>
        /// A malformed config section is logged and yields null, which leaves the factory with no
        /// settings providers.
        /// </summary>
        private static string GetSettingsProviderConfiguration(ISettingsProvider settingsProvider)
        {
            try
            {
                return settingsProvider?.GetValue("AdapterSettingsProviderConfiguration");
            }
            catch (ConfigurationErrorsException)
            {
                Logger.WriteError("Error in reading settings provider configuration values from config file.");
            }

            return null;
        }
    }
}
