/*
 * Tests how LoginClient chooses a login provider for the stored connection and what it saves after
 * a login. Each instance uses a fresh temporary folder holding a connections file and a shared
 * settings file, and Dispose deletes it. Two providers are offered in a fixed order: a test web
 * provider with two connection properties, then the user name provider. The scripted LoginView
 * answers prompts from a queue and records which provider each prompt was for, so tests can check
 * both the prompts and the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common.Configuration;
using Xunit;

namespace ElvaVio.OfficeConnect.Clients.Tests
{
    public sealed class LoginClientTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps instances and runs from sharing files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "LoginClientTests-" + Guid.NewGuid().ToString("N"));
        private readonly ConnectionsProvider connectionsProvider;
        private readonly SharedSettingsClient settings;
        private readonly TestWebLoginProvider web = new TestWebLoginProvider();
        private readonly UserLoginProvider user = new UserLoginProvider();

        public LoginClientTests()
        {
            Directory.CreateDirectory(this.folder);
            // Connections are read from and saved to connections.config inside the test folder.
            this.connectionsProvider = new ConnectionsProvider(new XmlFileConnectionConfigurationStore(Path.Combine(this.folder, "connections.config")), null);
            this.settings = new SharedSettingsClient(Path.Combine(this.folder, "shared.config"), SharedSettingsClient.DefaultXmlRootName);
        }

        /// <summary>
        /// The provider is the one the connection names, else the one whose connection properties
        /// the connection holds most of, else the first.
        /// </summary>
        [Theory]
        [InlineData("userLogin", "ApiUrl,ClientId", "userLogin")]
        [InlineData(null, "ApiUrl,ClientId", "web")]
        [InlineData(null, "ApiUrl", "web")]        // a tie goes to the earlier provider
        [InlineData(null, "Tenant", "userLogin")]   // a provider without properties scores one
        [InlineData("removed", "Tenant", "userLogin")]
        public void NewLoginClient_PicksTheProviderOfTheStoredConnection(string loginProviderId, string propertyKeys, string expected)
        {
            // Worked scores: with "ApiUrl", web holds one of its two keys and scores one, and
            // userLogin has no properties and also scores one, so the tie goes to web, listed
            // first. With "Tenant", web scores zero and userLogin one. "removed" names no
            // provider, so scoring decides.
            var properties = propertyKeys.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(k => new ConnectionProperty(k, "value"));
            this.Store(new ConnectionInfo("Main", new ConnectionPropertyCollection(properties)) { LoginProviderId = loginProviderId });

            // The view has no answers, so any prompt while building the client would empty the
            // queue and throw.
            var loginClient = this.CreateLoginClient(new LoginView());

            Assert.Equal(expected, loginClient.LoginProvider.Id);
            // The chosen provider carries the stored connection, not a new one.
            Assert.Equal("Main", loginClient.LoginProvider.ConnectionInfo.Name);
        }

        /// <summary>
        /// The user switches from the web login to the user name login and logs in: the connection
        /// is kept under the provider used, and becomes the last connection.
        /// </summary>
        [Fact]
        public void GetCredential_AfterTheUserSwitchesProvider_StoresTheConnectionWithTheProviderUsed()
        {
            var stored = this.Store(new ConnectionInfo("Main", new ConnectionPropertyCollection(new[] { new ConnectionProperty("ApiUrl", "https://a.example.com/") })) { LoginProviderId = "web" });
            var credential = new UserCredential("ann", "secret");
            // The first answer, to the web prompt, switches to the user provider; the second
            // answer, to the user prompt, is the credential.
            var view = new LoginView(new LoginResult(this.user), new LoginResult(credential));
            var loginClient = this.CreateLoginClient(view);

            var result = loginClient.GetCredential(false).GetAwaiter().GetResult();

            Assert.Same(credential, result);
            // The prompts came in this order: web for the stored connection, then userLogin after
            // the switch.
            Assert.Equal(new[] { "web", "userLogin" }, view.Asked);
            Assert.Same(this.user, loginClient.LoginProvider);
            Assert.Equal("userLogin", this.connectionsProvider.GetConnections()[stored.Id].LoginProviderId);
            // A fresh client reads shared.config from disk, so this checks what was written rather
            // than what this.settings holds in memory.
            Assert.Equal(stored.Id, new SharedSettingsClient(Path.Combine(this.folder, "shared.config"), SharedSettingsClient.DefaultXmlRootName).LastConnectionId);
        }

        public void Dispose()
        {
            this.settings.Dispose();
            Directory.Delete(this.folder, true);
        }

        private ConnectionInfo Store(ConnectionInfo connection)
        {
            // Saves a collection holding only this connection.
            this.connectionsProvider.SaveConnections(new ConnectionInfoCollection { connection });
            return connection;
        }

        private LoginClient CreateLoginClient(ILoginViewClient view)
        {
            // Array order matters: web comes first and wins ties in provider scoring.
            return new LoginClient(new TestConnectionInfoClient(this.connectionsProvider, this.settings), view, new LoginProvider[] { this.web, this.user }, false, true);
        }

        private sealed class TestConnectionInfoClient : ConnectionInfoClient
        {
            public TestConnectionInfoClient(IConnectionsProvider connectionsProvider, ISharedSettingsClient sharedSettingsClient)
                : base(connectionsProvider, sharedSettingsClient)
            {
            }

            /// <summary>
            /// Returns the connection unchanged.
            /// </summary>
            public override ConnectionInfo CreateConnectionWithPropertiesApplied(ConnectionInfo connection) => connection;

            /// <summary>
            /// A new connection is named "New" and has no properties.
            /// </summary>
            protected override ConnectionInfo CreateNewConnectionInternal() => new ConnectionInfo("New", new ConnectionPropertyCollection());
        }

        /// <summary>
        /// A web provider that can log in, with id "web", the two properties used for scoring, and
        /// zero or null display values.
        /// </summary>
        private sealed class TestWebLoginProvider : WebLoginProvider
        {
            public TestWebLoginProvider()
            {
                this.CanLogIn = true;
            }

            public override string Id => "web";

            public override LoginDisplay LoginDisplay => null;

            public override int SuggestedBrowserHeight => 0;

            public override int SuggestedBrowserWidth => 0;

            public override int MinimumWindowHeight => 0;

            public override int MinimumWindowWidth => 0;

            public override WebLoginMode WebLoginMode => default;

            public override IEnumerable<ConnectionPropertyMetadata> GetConnectionPropertyMetadata()
            {
                // ApiUrl and ClientId are the keys a stored connection is scored against for this
                // provider.
                return new ConnectionPropertyMetadata[] { new TextConnectionPropertyMetadata("ApiUrl", "API"), new TextConnectionPropertyMetadata("ClientId", "Client") };
            }
        }

        /// <summary>
        /// Answers the login window's questions in the order given, as a user would.
        /// </summary>
        private sealed class LoginView : ILoginViewClient
        {
            /// <summary>
            /// Dequeue throws when the queue is empty, so an extra prompt fails the test.
            /// </summary>
            private readonly Queue<LoginResult> answers;

            public LoginView(params LoginResult[] answers)
            {
                this.answers = new Queue<LoginResult>(answers);
            }

            public List<string> Asked { get; } = new List<string>();

            public LoginResult GetCredential(WebLoginProvider provider, IEnumerable<LoginProvider> loginProviders, IEnumerable<ConnectionInfo> connections, bool preventLoginChange, bool showTenantSelection)
            {
                // Each prompt records its provider id in call order before answering.
                this.Asked.Add(provider.Id);
                return this.answers.Dequeue();
            }

            public LoginResult GetCredential(UserLoginProvider provider, bool preventLoginChange)
            {
                this.Asked.Add(provider.Id);
                return this.answers.Dequeue();
            }

            public ConnectionInfo ManageConnections(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient)
            {
                // Managing connections is not part of these tests, so any call fails.
                throw new NotSupportedException();
            }
        }
    }
}
