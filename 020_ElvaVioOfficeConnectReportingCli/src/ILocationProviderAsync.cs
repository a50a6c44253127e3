using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Awaitable selection lookup.
    /// </summary>
    public interface ILocationProviderAsync
    {
        /// <summary>        
        /// Gets the selected locations when user clicks in the Client grid.
        /// </summary> 
        Task<IEnumerable<ILocationInfo>> GetSelectedLocationsAsync();

        /// <summary>        
        /// Gets the selected locations when user clicks in the Client grid.
        /// </summary> 
        /// <param name="maximumCount">The maximum number of locations to return.</param>
        Task<IEnumerable<ILocationInfo>> GetSelectedLocationsAsync(int maximumCount);
    }
}
