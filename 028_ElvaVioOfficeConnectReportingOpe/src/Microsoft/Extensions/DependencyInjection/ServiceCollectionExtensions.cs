using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Operations;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Extension methods for setting up reporting client services in an <see cref="IServiceCollection" />.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds reporting client services to the specified <see cref="IServiceCollection" />.
        /// </summary>
        /// <param name="services">The <see cref="IServiceCollection" /> to add services to.</param>
        /// <remarks>
        /// This method should only be called once for a given <see cref="IServiceCollection" />.
        /// </remarks>
        public static void AddReportingClientServices(this IServiceCollection services)
        {
            // Fail fast on a null collection, before any registration is attempted.
            Throw.IfNull(services, nameof(services));

            // Singletons give one shared instance per container. Calling this twice adds duplicate
            // registrations, and a single resolve then returns the last one added.
            services.AddSingleton<IGetElementsService, GetElementsService>();
            services.AddSingleton<ICoordinateOperationFactory, CoordinateOperationFactory>();
        }
    }
}
