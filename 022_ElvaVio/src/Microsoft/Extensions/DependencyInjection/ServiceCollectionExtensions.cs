using System.Configuration;
using ElvaVio.Common;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Configuration;
using ElvaVio.Reporting.DataAdapter;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Extension methods for <see cref="IServiceCollection"/> specific to the Reporting Client MS Office Add-ins on Windows.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the Windows clients and stores that the common reporting services
        /// (RegisterCommonServices) and the DataAdapterManager take from the container, built as
        /// <see cref="ClientInitialization.CreateDataAdapterManager"/> builds them. The container must
        /// also hold the ConfigurationManagerSettingsProvider, ILoginViewClient, ISharedSettingsClient
        /// and IAuthenticationStatusProvider.
        /// </summary>
        public static void AddWindowsClients(this IServiceCollection services)
        {
            Throw.IfNull(services, nameof(services));

            services.TryAddSingleton<IDialogClient>(_ => new DialogClient());
            services.TryAddSingleton<IDialogClientAsync>(p => (IDialogClientAsync)p.GetService<IDialogClient>());
            services.TryAddSingleton<IDataAdapterSettingsProviderFactory>(p =>
            {
                var settingsProvider = p.GetService<ConfigurationManagerSettingsProvider>();
                return new DataAdapterSettingsProviderFactory(GetSettingsProviderConfiguration(settingsProvider), settingsProvider?.GetValuePairs());
            });

            // The definition provider instance must be initialized before it is read.
            services.TryAddSingleton<IDataAdapterDefinitionProvider>(_ =>
            {
                DataAdapterDefinitionProvider.InitializeInstance(new CompositionDataAdapterLoader());
                return DataAdapterDefinitionProvider.Instance;
            });
            services.TryAddSingleton<IDataAdapterAccessor>(p => new DataAdapterAccessor(p.GetService<IDataAdapterSettingsProviderFactory>(), new CompositionDataAdapterLoader()));

            // Connection info is built from seeded connections stored in the registry under the
            // default seeded path.
            services.TryAddSingleton<IConnectionConfigurationStore>(_ => new RegistryConnectionConfigurationStore(ApplicationRegistry.DefaultSeededConnectionsRegistryKeyPath));

            // Credentials and the last-active entry live in two separate registry values under the
            // same key; one session service serves as both stores.
            services.TryAddSingleton(_ => new SharedSessionService(
                new RegistryDataStore("SOFTWARE\\ElvaVio", ApplicationRegistry.Entry.Credential),
                new RegistryDataStore("SOFTWARE\\ElvaVio", ApplicationRegistry.Entry.LastActive),
                new DataProtection()));
            services.TryAddSingleton<ISharedSessionService>(p => p.GetService<SharedSessionService>());
            services.TryAddSingleton<IPersistedCredentialStore>(p => p.GetService<SharedSessionService>());

            services.TryAddSingleton(p => new DataAdapterClient(p.GetService<ILoginClientFactory>(), p.GetService<IDialogClient>(), p.GetService<IConnectionInfoClient>(), p.GetService<ISharedSettingsClient>()));
            services.TryAddSingleton<IDataAdapterActionExecuter>(p => new DataAdapterActionExecuter(p.GetService<ICredentialProvider>(), p.GetService<IPersistedCredentialStore>(), p.GetService<DataAdapterClient>(), p.GetService<IAuthenticationStatusProvider>()));
        }

        /// <summary>
        /// Returns null when the provider is null or the config file is malformed, so a broken
        /// configuration section is logged and treated as absent rather than aborting setup.
        /// </summary>
        private static string GetSettingsProviderConfiguration(ConfigurationManagerSettingsProvider settingsProvider)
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
