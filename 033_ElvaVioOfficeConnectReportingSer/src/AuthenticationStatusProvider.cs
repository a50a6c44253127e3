using System;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Holds the login state of the user and tells listeners each time it is set.
    /// </summary>
    public class AuthenticationStatusProvider : IAuthenticationStatusProvider
    {
        public event EventHandler<AuthenticationStatusChangedEventArgs> AuthenticationStatusChanged;

        public bool IsLoggedIn { get; private set; }

        /// <summary>
        /// The state is stored before the event is raised, so handlers read the new state.
        /// </summary>
        public void SetLoginState(bool isLoggedIn)
        {
            IsLoggedIn = isLoggedIn;
            AuthenticationStatusChanged?.Invoke(this, new AuthenticationStatusChangedEventArgs(isLoggedIn));
        }
    }
}
