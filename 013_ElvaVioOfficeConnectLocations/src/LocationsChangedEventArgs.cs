using System;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Raised by a location manager when the places of its locations may have changed.
    /// </summary>
    public class LocationsChangedEventArgs : EventArgs
    {
    }
}
