/*
 * Registers the controller layer with the dependency injection container as singletons, mapping
 * each interface through a factory onto one concrete registration so that every interface of a
 * class resolves to the same shared instance and its state.
 */
using Microsoft.Extensions.DependencyInjection;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Services.Common;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds the controller services.
        /// </summary>
        /// <param name="services">The service descriptors.</param>
        public static void AddControllers(this IServiceCollection services)
        {
            Throw.IfNull(services, nameof(services));

            services.AddSingleton<ApplicationSession>();
            // Both interfaces forward to the ApplicationSession singleton, so consumers of either
            // see the same data sessions and current instance.
            services.AddSingleton<IClientInstanceDataAccessProvider>(p => p.GetService<ApplicationSession>());
            services.AddSingleton<ICurrentInstanceProvider>(p => p.GetService<ApplicationSession>());

            services.AddSingleton<InstanceDataService>();
            // These four interfaces all resolve to the one InstanceDataService instance, sharing
            // its cached data.
            services.AddSingleton<IInstanceDataService>(p => p.GetService<InstanceDataService>());
            services.AddSingleton<IInstanceDataProvider>(p => p.GetService<InstanceDataService>());
            services.AddSingleton<IInstanceDataCache>(p => p.GetService<InstanceDataService>());
            services.AddSingleton<IDataAccessCache>(p => p.GetService<InstanceDataService>());

            services.AddSingleton<DataAdapterManager>();
            services.AddSingleton<IDataAdapterManager, DataAdapterManager>(p => p.GetService<DataAdapterManager>());
        }
    }
}
