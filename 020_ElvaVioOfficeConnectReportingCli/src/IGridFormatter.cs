/*
 * Applies a range format for one format property to one or several locations, and resets
 * formatting either wholly or for a single property, per location or across everything.
 */
using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IGridFormatter
    {
        void SetFormat(IEnumerable<Location> locations, FormatProperty formatProperty, RangeFormat format);
        void SetFormat(Location location, FormatProperty formatProperty, RangeFormat format);
        void ResetFormat(IEnumerable<Location> locations);
        void ResetFormat(IEnumerable<Location> locations, FormatProperty formatProperty);
        void ResetFormat(Location location);
        void ResetAll();
    }
}
