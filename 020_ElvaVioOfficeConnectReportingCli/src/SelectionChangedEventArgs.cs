using ElvaVio.OfficeConnect.Locations;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Carries the new selection of a worksheet and, for an update of an earlier selection, the
    /// selection it replaces.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IEnumerable<ILocationInfo> newSelection, IEnumerable<ILocationInfo> previousSelection, bool isUpdate)
        {
            NewSelection = newSelection;
            PreviousSelection = previousSelection;
            IsUpdate = isUpdate;
        }

        public IEnumerable<ILocationInfo> NewSelection { get; }

        public IEnumerable<ILocationInfo> PreviousSelection { get; }

        /// <summary>
        /// True when the new selection extends or reduces the previous one.
        /// </summary>
        public bool IsUpdate { get; }
    }
}
