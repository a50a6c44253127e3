/*
 * Reads range values either with no arguments or for a given set of locations.
 */
using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IRangeClient
    {
        IEnumerable<RangeValue> GetValues();
        IEnumerable<RangeValue> GetValues(IEnumerable<Location> locations);
    }
}
