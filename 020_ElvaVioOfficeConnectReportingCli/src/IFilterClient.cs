/*
 * Checks whether auto filter is on and runs an action without filters applied.
 */
using System;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IFilterClient
    {
        Task<bool> IsAutoFilterEnabledAsync();

        Task ExecuteWithoutFiltersAsync(Action action);
    }
}
