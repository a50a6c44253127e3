using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Tells whether elements are being updated.
    /// </summary>
    public class UpdateElementStatusChangedEventArgs : EventArgs
    {
        public UpdateElementStatusChangedEventArgs(bool isUpdating)
        {
            IsUpdating = isUpdating;
        }

        public bool IsUpdating { get; }
    }
}
