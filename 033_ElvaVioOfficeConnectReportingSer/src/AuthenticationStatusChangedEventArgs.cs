using System;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Tells whether the user is now logged in.
    /// </summary>
    public class AuthenticationStatusChangedEventArgs : EventArgs
    {
        public AuthenticationStatusChangedEventArgs(bool isLoggedIn)
        {
            IsLoggedIn = isLoggedIn;
        }

        public bool IsLoggedIn { get; }
    }
}
