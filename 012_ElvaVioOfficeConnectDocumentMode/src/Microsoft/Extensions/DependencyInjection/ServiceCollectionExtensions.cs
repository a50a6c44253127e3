using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;


namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Extensions on <see cref="IServiceCollection"/> to add document managers.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds the document manager based on local source.
        /// </summary>
        /// <param name="services">The service.</param>
        public static void AddDocumentManagers(this IServiceCollection services)
        {
            Throw.IfNull(services, "services");
            services.AddSingleton<DocumentManager>();
            services.AddSingleton<IDocumentManager, DocumentManager>(p => p.GetService<DocumentManager>());
        }
    }
}
