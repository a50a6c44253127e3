using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Use this interface to bind updating status events.
    /// </summary>
    public interface IUpdateElementsStatusProvider
    {
        /// <summary>
        /// Current updating state; changes to it are reported through the status changed event.
        /// </summary>
        bool IsUpdating { get; }
        event EventHandler<UpdateElementStatusChangedEventArgs> UpdateElementStatusChanged;
        /// <summary>
        /// Sets the updating state for elements.
        /// </summary>
        void SetElementUpdatingState(bool isUpdating);
    }
}
