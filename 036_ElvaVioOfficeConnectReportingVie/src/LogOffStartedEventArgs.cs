/*
 * Event data with a settable Cancel flag for log-off start handlers.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class LogOffStartedEventArgs : EventArgs
    {
        public bool Cancel
        {
            get; set;
        }
    }
}
