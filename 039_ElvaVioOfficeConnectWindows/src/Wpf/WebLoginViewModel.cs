namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using ElvaVio.Connection;
    using ElvaVio.OfficeConnect.Clients.Interfaces;

    /// <summary>
    /// State of the web login window: the provider whose login page is shown, the connections
    /// and other login providers the user may switch to, and the result that the window hands
    /// back. Closing the window without a result gives a result without a credential.
    /// </summary>
    public class WebLoginViewModel
    {
        private readonly bool showConnectionSelection;

        public WebLoginViewModel(WebLoginProvider provider)
            : this(provider, Enumerable.Empty<LoginProvider>(), Enumerable.Empty<ConnectionInfo>(), false)
        {
        }

        public WebLoginViewModel(WebLoginProvider provider, IEnumerable<LoginProvider> loginProviders, IEnumerable<ConnectionInfo> connections, bool showConnectionSelection)
        {
            this.Provider = provider ?? throw new ArgumentNullException(nameof(provider));
            this.OtherLoginProviders = (loginProviders ?? Enumerable.Empty<LoginProvider>()).Where(p => p != null && p.Id != provider.Id).ToList();
            this.Connections = (connections ?? Enumerable.Empty<ConnectionInfo>()).ToList();
            this.showConnectionSelection = showConnectionSelection;
            this.Result = new LoginResult((ICredential)null);
        }

        public WebLoginProvider Provider { get; }

        public Uri LoginUrl => this.Provider.LoginUrl;

        public IList<LoginProvider> OtherLoginProviders { get; }

        public IList<ConnectionInfo> Connections { get; }

        /// <summary>
        /// Gets or sets whether the user is kept from switching connection or login provider.
        /// </summary>
        public bool DisableConnectionChange { get; set; }

        public bool ShowConnectionSelection => this.showConnectionSelection && !this.DisableConnectionChange;

        public bool ShowLoginProviderSelection => !this.DisableConnectionChange && this.OtherLoginProviders.Count > 0;

        public ConnectionInfo CurrentConnection => this.Provider.ConnectionInfo;

        public LoginResult Result { get; private set; }

        /// <summary>
        /// Whether the address is the provider's custom protocol, to which its login page
        /// redirects once the user has signed in.
        /// </summary>
        public bool IsCustomProtocolRedirect(Uri uri)
        {
            return this.Provider.RedirectsToCustomProtocol
                && uri != null
                && string.Equals(uri.Scheme, this.Provider.CustomProtocolScheme, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Asks the provider's credential factory for a credential from the given sign-in result.
        /// Returns true, and keeps the credential as the result, when one was made.
        /// </summary>
        public async Task<bool> TryCompleteLoginAsync(ICredentialSource credentialSource)
        {
            if (this.Provider.CredentialFactory == null)
            {
                return false;
            }

            var credential = await this.Provider.CredentialFactory.CreateCredentialAsync(credentialSource).ConfigureAwait(true);
            if (credential == null)
            {
                return false;
            }

            this.Result = new LoginResult(credential);
            return true;
        }

        public void SelectConnection(ConnectionInfo connection)
        {
            this.Result = new LoginResult(connection);
        }

        public void SelectLoginProvider(LoginProvider loginProvider)
        {
            this.Result = new LoginResult(loginProvider);
        }

        public void RequestManageConnections()
        {
            this.Result = new LoginResult(ChangeLoginSettingsRequest.Modify);
        }
    }
}
