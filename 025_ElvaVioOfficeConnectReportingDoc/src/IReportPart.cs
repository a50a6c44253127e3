/*
 * A report part with a fixed Id. Its location and its dependent locations can each be replaced
 * through an Update method.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public interface IReportPart
    {
        Location Location { get; }
        Guid Id { get; }
        void UpdateLocation(Location location);
        IEnumerable<Location> DependentLocations { get; }
        void UpdateDependentLocations(IEnumerable<Location> locations);
    }
}
