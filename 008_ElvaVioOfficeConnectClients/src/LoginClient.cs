/*
 * Drives an interactive login loop: it picks a login provider that fits the current connection,
 * shows the login view for it, and reacts to what the view returns until a credential is obtained
 * or the attempt ends with null. The constructor loads the current connection from the connection
 * info client and selects the provider. GetCredential then alternates between login passes and
 * connection-management passes, switching provider or connection as the view requests. A
 * connection is pushed into a provider with SetConnectionInfo before the provider uses it, and
 * connections are saved only after a credential comes back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Clients
{
    /// <summary>
    /// Client for handling login, accepting input from configured login views.
    /// </summary>
    public class LoginClient : ILoginClient
    {
        /// <inheritdoc/>
        public CredentialFactory CredentialFactory => LoginProvider?.CredentialFactory;
        /// <summary>
        /// Login provider that login views obtained
        /// </summary>
        public LoginProvider LoginProvider { get; private set; }

        private readonly System.Collections.Generic.IEnumerable<LoginProvider> loginProviders;
        private readonly IConnectionInfoClient connectionInfoClient;
        private readonly ILoginViewClient loginViewClient;
        /// <summary>
        /// Working connection for the current login attempt; it can differ from the one the
        /// connection info client holds as current.
        /// </summary>
        private ConnectionInfo connectionInfo;
        private readonly bool allowTenantSelectionAtLogin;

        /// <summary>
        /// Create a login client and get the last logged-in connection
        /// </summary>
        /// <param name="connectionInfoClient">Client for handling last logged-in connection</param>
        /// <param name="loginViewClient">Client for handling login views</param>
        /// <param name="providers">Configured login providers</param>
        /// <param name="allowTenantSelectionAtLogin">Whether or not to allow connection selection at different login providers (Saaws vs Saaws auth server)</param>
        /// <param name="ensureLatestConnection">Whether or not to ensure the latest connections are loaded.</param>
        /// <exception cref="ArgumentNullException">
        /// The login provider is <c>null</c>.
        /// The login view client is <c>null</c>
        /// </exception>
        /// <exception cref="ArgumentException">The login providers are not set</exception>
        public LoginClient(IConnectionInfoClient connectionInfoClient, ILoginViewClient loginViewClient, System.Collections.Generic.IEnumerable<LoginProvider> providers, bool allowTenantSelectionAtLogin, bool ensureLatestConnection)
        {
            this.connectionInfoClient = connectionInfoClient ?? throw new ArgumentNullException(nameof(connectionInfoClient));
            this.loginViewClient = loginViewClient ?? throw new ArgumentNullException(nameof(loginViewClient));
            if (providers.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(providers));
            }

            this.allowTenantSelectionAtLogin = allowTenantSelectionAtLogin;
            this.connectionInfo = this.connectionInfoClient.GetConnection(ensureLatestConnection);
            this.loginProviders = providers;
            // Runs last because it needs both the loaded connection and the provider list.
            SetLoginProvider();
        }

        /// <summary>
        /// Create a login client and get the last logged-in connection
        /// </summary>
        /// <param name="connectionInfoClient">Client for handling last logged-in connection</param>
        /// <param name="loginViewClient">Client for handling login views</param>
        /// <param name="providers">Configured login providers</param>
        /// <param name="allowTenantSelectionAtLogin">Whether or not to allow connection selection at different login providers (Saaws vs Saaws auth server)</param>
        /// <exception cref="ArgumentNullException">
        /// The login provider is <c>null</c>.
        /// The login view client is <c>null</c>
        /// </exception>
        /// <exception cref="ArgumentException">The login providers are not set</exception>
        public LoginClient(IConnectionInfoClient connectionInfoClient, ILoginViewClient loginViewClient, System.Collections.Generic.IEnumerable<LoginProvider> providers, bool allowTenantSelectionAtLogin)
            : this(connectionInfoClient, loginViewClient, providers, allowTenantSelectionAtLogin, false)
        { }

        /// <inheritdoc/>
        public Task<ICredential> GetCredential(bool preventLoginChange)
        {
            ICredential credential = null;
            LoginResult loginResult = null;
            // Kept to decide, once a credential arrives, whether the connection changed during
            // this call and must be saved.
            var oldConnection = connectionInfo;
            LoginProvider currentProvider = LoginProvider;
            ChangeLoginSettingsRequest settingsChangeRequest = ChangeLoginSettingsRequest.None;
            // Connection selection starts enabled only when tenant selection is allowed and the
            // provider supports several connections.
            var allowConnectionSelection = allowTenantSelectionAtLogin && currentProvider.AreMultipleConnectionsSupported;
            bool connectionReset = false;

            // The loop is left through the return statements inside it.
            while (credential == null)
            {
                // A login pass needs a provider that can log in and no pending settings request;
                // otherwise the pass manages connection settings instead.
                if (currentProvider.CanLogIn && settingsChangeRequest == ChangeLoginSettingsRequest.None)
                {
                    // The provider is committed to the public property only when a login is about
                    // to be attempted with it.
                    this.LoginProvider = currentProvider;
                    connectionReset = false;
                    var allConnections = connectionInfoClient.GetConnections();
                    bool requireConnectionSelection = allConnections?.RequireConnectionSelection ?? false;
                    // Example: tenant selection allowed and multiple connections supported gives
                    // true on the first pass. Right after the user switched connection it is
                    // false. A collection that requires selection turns it on only if the previous
                    // result did not change connection.
                    allowConnectionSelection =
                        loginResult?.HasConnectionChanged != true
                        && (allowConnectionSelection || requireConnectionSelection);
                    var supportedConnections = GetSupportedConnections(allConnections, currentProvider);
                    // If the working connection is neither in the provider's supported list nor
                    // accepted by the provider, it is replaced by the first supported one by name,
                    // or by a new one. connectionReset marks this replacement so that a later
                    // successful login stores it differently.
                    if (!supportedConnections.Any(c => c.Id == connectionInfo?.Id) &&
                        !LoginProvider.IsConnectionSupported(connectionInfo))
                    {
                        connectionInfo = supportedConnections.Any() ?
                            connectionInfoClient.CreateConnectionWithPropertiesApplied(supportedConnections.FirstOrDefault())
                            : connectionInfoClient.CreateNewConnection();
                        SetConnectionInfo(LoginProvider, connectionInfo);
                        connectionReset = true;
                    }

                    // Web providers receive the full provider list, the supported connections and
                    // the selection flag, while user providers get only the change-prevention
                    // flag. Any other provider type ends the call with a null credential.
                    if (currentProvider is WebLoginProvider webLoginProvider)
                    {
                        loginResult = loginViewClient.GetCredential(webLoginProvider, loginProviders,
                            supportedConnections, preventLoginChange, allowConnectionSelection);
                    }
                    else if (currentProvider is UserLoginProvider userLoginProvider)
                    {
                        loginResult = loginViewClient.GetCredential(userLoginProvider,
                            preventLoginChange);
                    }
                    else
                    {
                        return Task.FromResult<ICredential>(null);
                    }

                    // A settings request takes precedence over any connection or provider change
                    // reported in the same result.
                    if (loginResult.SettingsChangeRequest != ChangeLoginSettingsRequest.None)
                    {
                        settingsChangeRequest = loginResult.SettingsChangeRequest;
                    }
                    else if (loginResult.HasConnectionChanged)
                    {
                        // The chosen connection gets properties applied and is pushed to the
                        // provider, and the next pass retries the login without offering selection
                        // again.
                        allowConnectionSelection = false;
                        connectionInfo = connectionInfoClient.CreateConnectionWithPropertiesApplied(loginResult.NewConnection);
                        SetConnectionInfo(currentProvider, connectionInfo);
                    }
                    else if (loginResult.HasLoginProviderChanged)
                    {
                        // The new provider is not committed yet; the next pass tries it. Its
                        // connection starts from the client's cached current one; if the provider
                        // can't use it, the first supported connection or a new one is taken, made
                        // current and saved as last used.
                        currentProvider = loginResult.NewLoginProvider;
                        connectionInfo = connectionInfoClient.GetConnection();
                        if (!currentProvider.IsConnectionSupported(connectionInfo))
                        {
                            var supportedConncetion = GetSupportedConnections(allConnections, loginResult.NewLoginProvider).FirstOrDefault();
                            connectionInfo = supportedConncetion != null
                                ? connectionInfoClient.CreateConnectionWithPropertiesApplied(supportedConncetion)
                                : connectionInfoClient.CreateNewConnection();
                            connectionInfoClient.SetCurrentConnection(connectionInfo);
                        }

                        SetConnectionInfo(currentProvider, connectionInfo);
                        // Selection is recomputed for the new provider from the required and
                        // allowed flags.
                        allowConnectionSelection = (requireConnectionSelection ||
                                                    allowTenantSelectionAtLogin)
                                                   && currentProvider.AreMultipleConnectionsSupported;
                    }
                    else
                    {
                        // Without a credential, nothing is saved and null is returned.
                        if (loginResult.Credential != null)
                        {
                            bool connectionModified = false;
                            // Stamping the provider Id lets SetLoginProvider match this provider
                            // directly next time.
                            if (!string.Equals(connectionInfo.LoginProviderId, currentProvider.Id, StringComparison.Ordinal))
                            {
                                connectionInfo.LoginProviderId = currentProvider.Id;
                                connectionModified = true;
                            }
                            // Saves when the provider Id was stamped, when the connection no
                            // longer matches the one from the start of the call, or when it
                            // reports being modified.
                            if (connectionModified
                                || !oldConnection.IsEquivalentTo(connectionInfo)
                                || connectionInfo.HasBeenModified)
                            {
                                if (!connectionReset)
                                {
                                    connectionInfoClient.UpdateConnection(connectionInfo);
                                    connectionInfoClient.SetCurrentConnection(connectionInfo);
                                }
                                else
                                {
                                    // For a replaced connection, the client's existing current
                                    // connection is stamped with the provider Id and stored
                                    // instead. The replacement becomes current only in memory, so
                                    // the saved last connection id stays unchanged.
                                    var oldConnectionInfo = connectionInfoClient.GetConnection();
                                    oldConnectionInfo.LoginProviderId = LoginProvider.Id;
                                    connectionInfoClient.UpdateConnection(oldConnectionInfo);
                                    connectionInfoClient.SetCurrentConnection(connectionInfo, false);
                                }
                            }
                        }
                        return Task.FromResult(loginResult.Credential);
                    }
                }
                else
                {
                    // Only Modify, or no request, opens connection management; any other request
                    // value is just cleared below.
                    if (settingsChangeRequest == ChangeLoginSettingsRequest.Modify
                        || settingsChangeRequest == ChangeLoginSettingsRequest.None)
                    {
                        ConnectionInfo newConnectionInfo = GetConnectionDefinition(currentProvider);
                        if (newConnectionInfo != null)
                        {
                            // A connection returned from management is made current and saved as
                            // last used. The loop goes on to log in with it only if the provider
                            // can now log in; otherwise the call ends with null.
                            newConnectionInfo = connectionInfoClient.CreateConnectionWithPropertiesApplied(newConnectionInfo);
                            connectionInfoClient.SetCurrentConnection(newConnectionInfo);
                            SetConnectionInfo(currentProvider, newConnectionInfo);
                            if (currentProvider.CanLogIn)
                            {
                                connectionInfo = newConnectionInfo;
                            }
                            else
                            {
                                return Task.FromResult((ICredential)null);
                            }
                        }
                        else if (currentProvider == LoginProvider
                            && settingsChangeRequest == ChangeLoginSettingsRequest.None)
                        {
                            //  Cannot login even after cancel
                            //  Connection cannot login.
                            //  Try available login provider

                            var provider = loginProviders.FirstOrDefault(p => p != currentProvider);
                            // The fallback is the first configured provider other than the current
                            // one, compared by reference. It is used only if it can log in;
                            // otherwise the call ends with null.
                            if (provider != null && provider.CanLogIn)
                            {
                                currentProvider = provider;
                                SetConnectionInfo(currentProvider, connectionInfo);
                            }
                            else
                            {
                                return Task.FromResult((ICredential)null);
                            }
                        }
                        else
                        {
                            // With a Modify request or an uncommitted provider, the committed
                            // provider is restored and given the client's current connection with
                            // properties applied. The working connection variable is not changed
                            // here.
                            currentProvider = LoginProvider;
                            SetConnectionInfo(currentProvider,
                                connectionInfoClient.CreateConnectionWithPropertiesApplied(connectionInfoClient.GetConnection()));
                        }
                    }
                    // Clearing the request lets the next pass attempt a login again.
                    settingsChangeRequest = ChangeLoginSettingsRequest.None;
                }
            }

            return Task.FromResult<ICredential>(null);
        }

        private void SetLoginProvider()
        {
            LoginProvider provider = null;

            if (!string.IsNullOrEmpty(connectionInfo.LoginProviderId))
            {
                provider = loginProviders.FirstOrDefault(p =>
                    string.Equals(connectionInfo.LoginProviderId, p.Id, StringComparison.Ordinal));
            }

            // Order of preference: the provider named by the connection's LoginProviderId (ordinal
            // match), then the best property match, then the first configured provider.
            provider = provider ?? MatchProvider() ?? loginProviders.FirstOrDefault();

            SetConnectionInfo(provider, connectionInfo);
            LoginProvider = provider;
        }

        /// <summary>
        /// Scores each provider by how many of its value property keys the connection has, and a
        /// provider without value metadata scores 1. Only a strictly higher score replaces the
        /// best, so earlier providers win ties, and if every score is 0 the result is null.
        /// Example: a provider with keys A and B where only A is present scores 1, tying with a
        /// keyless provider listed later, which loses.
        /// </summary>
        private LoginProvider MatchProvider()
        {
            (LoginProvider provider, int matches) best = default;

            foreach (var loginProvider in loginProviders)
            {
                int matchCount = 0;
                int keyCount = 0;
                // A null metadata list counts as zero keys.
                foreach (var metadata in loginProvider.GetConnectionPropertyMetadata()?.OfType<IValueConnectionPropertyMetadata>()
                                         ?? Enumerable.Empty<IValueConnectionPropertyMetadata>())
                {
                    keyCount++;
                    if (connectionInfo.HasProperty(metadata.PropertyKey))
                    {
                        matchCount++;
                    }
                }

                if (keyCount == 0)
                {
                    matchCount++;
                }

                if (matchCount > best.matches)
                {
                    best = (loginProvider, matchCount);
                }
            }

            return best.provider;
        }

        private ConnectionInfo GetConnectionDefinition(LoginProvider loginProvider)
        {
            SetConnectionInfo(loginProvider, connectionInfo);
            // The working connection is pushed into the provider first, so the management view
            // starts from it. The connection the view returns, which can be null, decides the
            // caller's next step.
            return loginViewClient.ManageConnections(loginProvider, connectionInfoClient);
        }

        private static System.Collections.Generic.IEnumerable<ConnectionInfo>
            GetSupportedConnections(ConnectionInfoCollection allConnections, LoginProvider loginProvider)
        {
            // Sorted by name, so the first supported connection used elsewhere is the first by
            // name.
            return loginProvider.GetSupportedConnections(allConnections).OrderBy(c => c.Name);
        }

        private static void SetConnectionInfo(LoginProvider loginProvider, ConnectionInfo connectionInfo)
        {
            // Blocks until the provider's asynchronous update completes, keeping the calling steps
            // in order.
            loginProvider.SetConnectionInfo(connectionInfo).GetAwaiter().GetResult();
        }
    }
}
