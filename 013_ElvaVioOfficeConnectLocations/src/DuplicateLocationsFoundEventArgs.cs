using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Raised by a location manager when its store holds more than one entry for a location; the
    /// extra entries are the duplicates.
    /// </summary>
    public class DuplicateLocationsFoundEventArgs : EventArgs
    {
        public DuplicateLocationsFoundEventArgs(IEnumerable<ILocationInfo> duplicateLocations)
        {
            this.DuplicateLocations = duplicateLocations ?? throw new ArgumentNullException(nameof(duplicateLocations));
        }

        public IEnumerable<ILocationInfo> DuplicateLocations { get; }
    }
}
