using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Synchronous selection lookup; the async counterparts are inherited.
    /// </summary>
    public interface ILocationProvider : ILocationProviderAsync
    {
        /// <summary>        
        /// Gets the selected locations when user clicks in the Client grid.
        /// </summary> 
        IEnumerable<ILocationInfo> GetSelectedLocations();

        /// <summary>        
        /// Gets the selected locations when user clicks in the Client grid.
        /// </summary> 
        /// <param name="maximumCount">The maximum number of locations to return.</param>
        IEnumerable<ILocationInfo> GetSelectedLocations(int maximumCount);
    }
}
