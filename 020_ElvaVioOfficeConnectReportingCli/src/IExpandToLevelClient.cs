using ElvaVio.Reporting.DataAdapter;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Used to handle parent and level range selection. 
    /// </summary>
    public interface IExpandToLevelClient
    {
        /// <summary>
        /// Takes the window handle so the dialog can be parented to the host window, and uses
        /// element navigation to browse levels.
        /// </summary>
        ExpandToLevelDialogResult GetExpandOptions(ExpandToLevelClientInput input, IntPtr windowHandle, IReportElementNavigation elementNavigation);
    }
}
