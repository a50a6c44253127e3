/*
 * Exposes log-on state and a single Execute action, plus an event raised when log-off starts.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Clients;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public interface ILogOnViewModel
    {
        event EventHandler<LogOffStartedEventArgs> LogOffStarted;

        bool IsEnabled { get; }
        bool IsLoggedIn { get; }

        void Execute();
    }
}
