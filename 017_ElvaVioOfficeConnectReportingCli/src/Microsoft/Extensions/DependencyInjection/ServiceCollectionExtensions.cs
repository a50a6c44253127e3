/*
 * Registers the shared data-adapter, login, connection-info and credential services on an
 * IServiceCollection. Each factory lambda resolves its dependencies from the provider through
 * GetService at resolution time, and GetService yields null for any type that is not registered.
 * The credential provider depends on the login factory and the connection-info client, which are
 * also registered here.
 */
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

namespace Microsoft.Extensions.DependencyInjection
{
   public static class ServiceCollectionExtensions
   {
      public static void RegisterCommonServices(this IServiceCollection services)
      {
         // Both interfaces resolve to whatever the container holds for DataAdapterClient, so the
         // instance's lifetime follows that registration; transient here only means the lookup is
         // repeated on each request.
         services.AddTransient<IDataAdapterClient>(p => p.GetService<DataAdapterClient>());
         services.AddTransient<IDataAdapterMessageClient>(p => p.GetService<DataAdapterClient>());

         services.AddSingleton<ILoginClientFactory>(p => new LoginClientFactory(p.GetService<IDataAdapterDefinitionProvider>(),
                                                                                p.GetService<IDataAdapterSettingsProviderFactory>(),
                                                                                p.GetService<ILoginViewClient>()));

         // Because this is a singleton, the factory is built and Create is called only once, on
         // first resolution, against the configuration store available at that moment.
         services.AddSingleton<IConnectionInfoClient>(p => new ConnectionInfoClientFactory(p.GetService<IDataAdapterDefinitionProvider>(),
                                                                                                p.GetService<IDataAdapterSettingsProviderFactory>(),
                                                                                                p.GetService<ISharedSettingsClient>())
                                                              .Create(p.GetService<IConnectionConfigurationStore>()));

         // Forwards to the IConnectionInfoClient singleton, so both interfaces hand out the same
         // object.
         services.AddSingleton<IGetConnectionInfoClient>(p => p.GetService<IConnectionInfoClient>());

         // Receives the login factory and connection-info singletons registered above, so it
         // shares those exact instances.
         services.AddSingleton<ICredentialProvider>(p => new CredentialProvider(p.GetService<ILoginClientFactory>(),
                                                                                     p.GetService<IConnectionInfoClient>(),
                                                                                     p.GetService<IPersistedCredentialStore>(),
                                                                                     p.GetService<ISharedSettingsClient>()));
      }
   }
}
