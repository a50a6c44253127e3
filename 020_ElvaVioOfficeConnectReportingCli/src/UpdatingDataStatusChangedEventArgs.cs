using ElvaVio.Common;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Names the workbook whose data update started or completed.
    /// </summary>
    public class UpdatingDataStatusChangedEventArgs : EventArgs
    {
        public UpdatingDataStatusChangedEventArgs(Identity workBookIdentity)
        {
            WorkBookIdentity = workBookIdentity;
        }

        public Identity WorkBookIdentity { get; }
    }
}
