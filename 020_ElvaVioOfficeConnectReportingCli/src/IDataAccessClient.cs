using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Use this client to create objects that are scoped to a particular workbook instance.  
    /// </summary>
    public interface IDataAccessClient
    {
        /// <summary>
        /// Creates an <see cref="IInstanceProviderAsync"/> scoped to the active workbook.
        /// </summary>
        Task<IInstanceProviderAsync> CreateInstanceProviderAsync();

        /// <summary>
        /// Creates an <see cref="IReportElementAccess"/> scoped to the active workbook.
        /// </summary>
        Task<IReportElementAccess> CreateElementAccessAsync();

        /// <summary>
        /// Creates an <see cref="IReportElementAccess"/> scoped to the active workbook.
        /// </summary>
        /// <param name="ensureLatest">If true, validates the data that may be cached in the workbook.</param>
        Task<IReportElementAccess> CreateElementAccessAsync(bool ensureLatest);

        /// <summary>
        /// Creates an <see cref="ICalendarElementAccessAsync"/> scoped to the active workbook.
        /// </summary>
        Task<ICalendarElementAccessAsync> CreateCalendarElementAccessAsync();

        /// <summary>
        /// Creates an <see cref="ICalendarInfoProviderAsync"/> scoped to the active workbook.
        /// </summary>
        Task<ICalendarInfoProviderAsync> CreateCalendarInfoProviderAsync();

        /// <summary>
        /// Creates an <see cref="ICoordinateActionResultProvider"/> scoped to the active workbook.
        /// </summary>
        Task<ICoordinateActionResultProvider> CreateCoordinateActionResultProviderAsync();

        /// <summary>
        /// Gets the <see cref="DataInstance"/> for the active workbook.
        /// </summary>
        Task<DataInstance> GetDataInstanceAsync();

        /// <summary>
        /// Cleans up all data access components associated with the active workbook.
        /// </summary>
        Task CleanUp();
    }
}
