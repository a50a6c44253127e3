/*
 * Checks which credential CredentialProvider.GetCredentialAsync returns for one connection. Each
 * case varies four things: whether a credential is kept, whether a new one is required, whether
 * the log-in provider supports the connection, and whether the user enters a credential or
 * cancels. The nested classes implement the interfaces the provider is built on and record what it
 * does. Login counts how often the form is shown, Connections keeps the connection made current,
 * Settings keeps the last log-in provider id and counts saves, and Store returns the kept
 * credential or null. Each case then checks those records against the expected source of the
 * credential.
 */
using System;
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Tests
{
    /// <summary>
    /// The credential for a data source: the one kept from an earlier log-in when there is one and
    /// a new one is not asked for, else the one the user enters at the log-in.
    /// </summary>
    public class CredentialProviderTests
    {
        /// <summary>
        /// Columns: credential kept, new one required, connection supported, credential entered,
        /// the connection's log-in provider id, and whether the credential is expected from the
        /// store. Only the first two rows expect the kept credential; requiring a new one or having
        /// none shows the form once.
        /// </summary>
        [Theory]
        [InlineData(true, false, true, true, null, true)]
        [InlineData(true, false, false, true, null, true)]
        [InlineData(true, true, true, true, "connection.provider", false)]
        [InlineData(false, false, true, true, null, false)]
        [InlineData(false, false, true, false, null, false)]
        public async Task TheKeptCredentialIsUsedUnlessANewOneIsAskedFor(bool kept, bool requireNew, bool supported, bool entered, string connectionProvider, bool fromStore)
        {
            var connection = new ConnectionInfo(new Uri("http://localhost/mock"), 0) { LoginProviderId = connectionProvider };
            var keptCredential = new UserCredential("kept.user", "secret");
            var enteredCredential = new UserCredential("new.user", "secret");
            // With entered false the form returns null, as when the user cancels the log-in.
            var login = new Login(supported, entered ? enteredCredential : null);
            var connections = new Connections(connection);
            var settings = new Settings();
            var provider = new CredentialProvider(login, connections, new Store(kept ? keptCredential : null), settings);

            var result = await provider.GetCredentialAsync(0, connection, true, requireNew);

            Assert.Equal(fromStore, result.FromPersistentStore);
            Assert.Same(fromStore ? keptCredential : entered ? enteredCredential : null, result.Credential);
            Assert.Equal(fromStore ? 0 : 1, login.Shown);
            // With the kept credential, a supported connection is made current as given, while an
            // unsupported one is replaced by the connection Connections creates, as in the second
            // row. After the form is shown, nothing is made current here.
            Assert.Equal(fromStore ? (supported ? connection : connections.Created) : null, connections.Current);
            // After an entered credential, the connection's own log-in provider id is recorded, or
            // "userLogin" when it has none (fourth row). A cancelled log-in records no id and
            // saves nothing.
            Assert.Equal(!fromStore && entered ? connectionProvider ?? "userLogin" : null, settings.LastLoginProviderId);
            Assert.Equal(!fromStore && entered ? 1 : 0, settings.Saved);
        }

        private sealed class Provider : UserLoginProvider
        {
            private readonly bool supported;

            public Provider(bool supported) => this.supported = supported;

            /// <summary>
            /// The answer is the supported column, which decides whether the kept credential's
            /// connection is made current as it is or a new connection is.
            /// </summary>
            public override bool IsConnectionSupported(ConnectionInfo connection) => this.supported;
        }

        /// <summary>
        /// The log-in form: the user enters a credential or cancels.
        /// </summary>
        private sealed class Login : ILoginClientFactory, ILoginClient
        {
            private readonly ICredential entered;

            public Login(bool supported, ICredential entered)
            {
                this.LoginProvider = new Provider(supported);
                this.entered = entered;
            }

            public int Shown { get; private set; }

            public LoginProvider LoginProvider { get; }

            public ILoginClient CreateLoginClient(int adapterId, IConnectionInfoClient connectionInfoClient, bool allowConnectionSelection) => this;

            /// <summary>
            /// Counts each showing, so a case can expect exactly one, or none when the kept
            /// credential is used.
            /// </summary>
            public Task<ICredential> GetCredential(bool preventLoginChange)
            {
                this.Shown++;
                return Task.FromResult(this.entered);
            }
        }

        private sealed class Connections : IConnectionInfoClient
        {
            private readonly ConnectionInfo connection;

            public Connections(ConnectionInfo connection) => this.connection = connection;

            /// <summary>
            /// A single fixed instance, so Equal can tell that this is the connection made current.
            /// </summary>
            public ConnectionInfo Created { get; } = new ConnectionInfo(new Uri("http://localhost/new"), 0);

            public ConnectionInfo Current { get; private set; }

            public ConnectionInfo CreateConnectionWithPropertiesApplied(ConnectionInfo connection) => connection;

            public ConnectionInfo CreateNewConnection() => this.Created;

            public ConnectionInfo GetConnection() => this.connection;

            public ConnectionInfo GetConnection(bool ensureLatest) => this.connection;

            public Task<ConnectionInfo> GetConnectionInfoAsync() => Task.FromResult(this.connection);

            public ConnectionInfoCollection GetConnections() => new ConnectionInfoCollection();

            public void RemoveConnection(ConnectionInfo connection) => throw new NotSupportedException();

            public void SetCurrentConnection(ConnectionInfo connection) => this.Current = connection;

            public void SetCurrentConnection(ConnectionInfo connection, bool save) => this.Current = connection;

            public void UpdateConnection(ConnectionInfo connection) => throw new NotSupportedException();
        }

        private sealed class Store : IPersistedCredentialStore
        {
            private readonly ICredential credential;

            public Store(ICredential credential) => this.credential = credential;

            public ICredential GetCredential(CredentialFactory factory) => this.credential;

            public Task<ICredential> GetCredential(CredentialFactory factory, ConnectionInfo info) => Task.FromResult(this.credential);

            /// <summary>
            /// Throws, so any attempt by the provider to keep a credential in the store would fail
            /// the case.
            /// </summary>
            public void SetCredential(ICredential credential) => throw new NotSupportedException();

            public void Clear() => throw new NotSupportedException();
        }

        private sealed class Settings : ISharedSettingsClient
        {
            public int Saved { get; private set; }

            public WebBrowserSizeCollection BrowserSizes { get; set; }

            public Guid LastConnectionId { get; set; }

            public string LastLoginProviderId { get; set; }

            public bool AllowTenantSelectionAtLogin { get; set; }

            public bool DoSettingsExist() => true;

            /// <summary>
            /// The expected count is one only after a credential was entered at the log-in.
            /// </summary>
            public void Save() => this.Saved++;
        }
    }
}
