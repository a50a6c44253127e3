/*
 * Holds one updating flag and raises UpdateElementStatusChanged every time the flag is set, even
 * if the value is unchanged. Subscribers get the new value in the event arguments.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public class UpdateElementsStatusProvider : IUpdateElementsStatusProvider
    {
        public event EventHandler<UpdateElementStatusChangedEventArgs> UpdateElementStatusChanged;
        public bool IsUpdating { get; private set; }

        public void SetElementUpdatingState(bool isUpdating)
        {
            IsUpdating = isUpdating;
            this.UpdateElementStatusChanged?.Invoke(this, new UpdateElementStatusChangedEventArgs(isUpdating));
        }
    }
}
