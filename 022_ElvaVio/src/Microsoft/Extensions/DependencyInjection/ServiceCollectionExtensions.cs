using System.Configuration;
using ElvaVio.Common;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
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
