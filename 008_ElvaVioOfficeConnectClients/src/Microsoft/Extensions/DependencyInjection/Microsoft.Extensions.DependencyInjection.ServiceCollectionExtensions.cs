using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Clients.Interfaces;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Contains extensions for registering Office Connect Clients with Dependency Injection Container
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers all shared clients with Dependency Injection Container
        /// </summary>
        /// <param name="services"><see cref="IServiceCollection"/></param>
        public static void AddSharedClients(this IServiceCollection services)
        {
            // Throws before anything is registered, so a null collection never leaves a partial
            // registration.
            ElvaVio.Common.Throw.IfNull(services, nameof(services));

            // Singletons, so every consumer shares one settings instance and sees the same
            // last-connection and browser-size values.
            services.AddSingleton<ISharedSettingsClient, SharedSettingsClient>();
            services.AddSingleton<IWebBrowserSizeTracker, WebBrowserSizeTracker>();
        }
    }
}
