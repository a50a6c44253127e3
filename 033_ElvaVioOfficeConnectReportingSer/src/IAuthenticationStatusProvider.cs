/*
 * Reports whether a user is logged in and raises an event when that status changes;
 * DataAdapterActionExecuter forces revalidation on logout.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public interface IAuthenticationStatusProvider
    {
        event EventHandler<AuthenticationStatusChangedEventArgs> AuthenticationStatusChanged;

        bool IsLoggedIn { get; }
    }
}
