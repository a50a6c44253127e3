/*
 * Checks how PlanningConnectionInfo resolves the API and log-in addresses from settings and from
 * stored connection properties, which log-in addresses PlanningLoginProvider offers, and the
 * sign-in flow against a planning service process shared by the class fixture. Pairs turns text
 * such as "a=b|c=d" into key and value pairs; it feeds both the Settings provider and the
 * connection property collections. The last test posts the service's sign-in form and turns the
 * returned page into a PlanningTokenCredential. It then round-trips that credential through its
 * persistent string and uses it for a call to the service.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Planning.Client;
using Xunit;

namespace ElvaVio.Planning.Common.Tests
{
    /// <summary>
    /// Where the planning connection points (settings and connection properties) and the log-in
    /// that turns the service's sign-in page into the credential the calls carry.
    /// </summary>
    public class PlanningConnectionTests : IClassFixture<PlanningServiceProcess>
    {
        /// <summary>
        /// The fixture is created once for the class and handed to every test, so all of them talk
        /// to the same service process.
        /// </summary>
        private readonly PlanningServiceProcess service;

        public PlanningConnectionTests(PlanningServiceProcess service)
        {
            this.service = service;
        }

        [Theory]
        [InlineData("PlanningApiBaseUrl=http://127.0.0.1:8090/|PlanningLoginUrl=http://127.0.0.1:8090/|ApiVersion=v1", "http://127.0.0.1:8090/api/v1", "http://127.0.0.1:8090/")]
        [InlineData("PlanningApiBaseUrl=http://127.0.0.1:8090/api|PlanningLoginUrl=http://127.0.0.1:8090/|ApiVersion=v1", "http://127.0.0.1:8090/api/v1", "http://127.0.0.1:8090/")]
        [InlineData("PlanningApiBaseUrl=http://127.0.0.1:8090/api/v1/|PlanningLoginUrl=http://127.0.0.1:8090/|ApiVersion=v1", "http://127.0.0.1:8090/api/v1/", "http://127.0.0.1:8090/")]
        [InlineData("AdaptivePlanningUrl=https://gw.example/x/api/v9|PlanningApiBaseUrl=http://base.example/|PlanningLoginUrl=http://base.example/login|ApiVersion=v1", "https://gw.example/x/api/v9", "https://gw.example/")]
        [InlineData("AdaptivePlanningUrl=https://gw.example/|AdaptivePlanningLoginUrl=https://sso.example/in|PlanningLoginUrl=http://base.example/login|ApiVersion=v2", "https://gw.example/api/v2", "https://sso.example/in")]
        public void ANewConnectionTakesTheServiceAddressesFromTheSettings(string settings, string apiUrl, string loginUrl)
        {
            var info = new PlanningConnectionInfo(new Settings(settings));

            Assert.Equal(apiUrl, info.DataSourceUri.AbsoluteUri);
            Assert.Equal(loginUrl, info.LoginUrl.AbsoluteUri);
        }

        /// <summary>
        /// Only a pair of addresses (PlanningApiUrl with PlanningAuthorizationUrl, or DataSourceUri
        /// with LoginUrl, which come back under the first two keys) is kept; a lone PlanningApiUrl
        /// falls back to the settings and leaves no properties.
        /// </summary>
        [Theory]
        [InlineData("PlanningApiUrl=https://own.example/|PlanningAuthorizationUrl=https://own.example/sso", "https://own.example/api/v1", "https://own.example/sso", "PlanningApiUrl,PlanningAuthorizationUrl")]
        [InlineData("DataSourceUri=https://old.example/|LoginUrl=https://old.example/sso", "https://old.example/api/v1", "https://old.example/sso", "PlanningApiUrl,PlanningAuthorizationUrl")]
        [InlineData("PlanningApiUrl=https://own.example/", "http://127.0.0.1:8090/api/v1", "http://127.0.0.1:8090/", "")]
        public void AStoredConnectionKeepsItsOwnAddressesOnlyWithBoth(string properties, string apiUrl, string loginUrl, string keys)
        {
            var collection = new ConnectionPropertyCollection(Pairs(properties).Select(p => new ConnectionProperty(p.Key, p.Value)));

            var info = new PlanningConnectionInfo(collection, new Settings("PlanningApiBaseUrl=http://127.0.0.1:8090/|PlanningLoginUrl=http://127.0.0.1:8090/|ApiVersion=v1"));

            Assert.Equal(apiUrl, info.DataSourceUri.AbsoluteUri);
            Assert.Equal(loginUrl, info.LoginUrl.AbsoluteUri);
            // Keys are sorted ordinally so the joined string does not depend on the order in which
            // the properties are stored.
            Assert.Equal(keys, string.Join(",", info.Properties.Select(p => p.Key).OrderBy(k => k, StringComparer.Ordinal)));
        }

        /// <summary>
        /// With no properties the settings host is offered; when either the API or the
        /// authorization host is on elsewhere.test, log-in is not offered and LoginUrl is not read.
        /// </summary>
        [Theory]
        [InlineData("", "http://127.0.0.1:8090/app?ra=true&ra_no_logo=true")]
        [InlineData("PlanningApiUrl=https://eu.domain-one.example/|PlanningAuthorizationUrl=https://login.domain-two.example/sso", "https://login.domain-two.example/app?ra=true&ra_no_logo=true")]
        [InlineData("PlanningApiUrl=https://eu.domain-one.example/|PlanningAuthorizationUrl=https://login.elsewhere.test/sso", null)]
        [InlineData("PlanningApiUrl=https://planning.elsewhere.test/|PlanningAuthorizationUrl=https://login.domain-two.example/sso", null)]
        public async Task LogInIsOfferedOnlyOnTheConfiguredOrTheServicesOwnDomains(string properties, string loginUrl)
        {
            var collection = new ConnectionPropertyCollection(Pairs(properties).Select(p => new ConnectionProperty(p.Key, p.Value)));
            // The provider itself is given empty settings; the addresses come only from the
            // connection info set below.
            var provider = new PlanningLoginProvider(new Settings(string.Empty));

            await provider.SetConnectionInfo(new PlanningConnectionInfo(collection, new Settings("PlanningApiBaseUrl=http://127.0.0.1:8090/|PlanningLoginUrl=http://127.0.0.1:8090/|ApiVersion=v1")));

            Assert.Equal(loginUrl != null, provider.CanLogIn);
            Assert.Equal(loginUrl, provider.CanLogIn ? provider.LoginUrl.AbsoluteUri : null);
        }

        [Theory]
        [InlineData("plan-2025", true)]
        [InlineData("wrong", false)]
        public async Task TheSignInPageGivesTheTicketCredentialThatTheCallsAndTheSavedConnectionCarry(string password, bool signedIn)
        {
            // The factory is rooted at the service's root, and its LoginUrl adds the /app path and
            // query checked below.
            var factory = new PlanningWebCredentialFactory(new Uri(this.service.ApiUrl, "/"));
            string page;
            using (var browser = new HttpClient())
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["login"] = "planner@example.test", ["password"] = password });
                // The page text is whatever the service returns for the posted form, signed in or
                // not.
                page = await (await browser.PostAsync(factory.LoginUrl, form)).Content.ReadAsStringAsync();
            }

            // A wrong password gives a null credential, which the cast lets through.
            var credential = (PlanningTokenCredential)await factory.CreateCredentialAsync(new WebCredentialSource(factory.LoginUrl, page));

            Assert.Equal("/app?ra=true&ra_no_logo=true", factory.LoginUrl.PathAndQuery);
            Assert.Equal(signedIn, credential != null);
            if (signedIn)
            {
                Assert.Equal("planner@example.test", credential.UserName);
                // Rebuilding the credential from its persistent string must reproduce the same
                // token and user name.
                var saved = (PlanningTokenCredential)factory.CreateCredential(credential.ToPersistentString());
                Assert.Equal((credential.Token, credential.UserName), (saved.Token, saved.UserName));
                // A successful version call with the rebuilt credential shows that the service
                // accepts the saved token.
                var client = new PlanningClient(this.service.ApiUrl, saved, new Customization(), new HttpClientFactory());
                VersionResponse versions = await client.SubmitAsync(new VersionRequest(), CancellationToken.None);
                Assert.True(versions.Success);
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> Pairs(string text)
        {
            // RemoveEmptyEntries makes empty text yield no pairs, and splitting at the first '='
            // lets a value contain '='; each entry must contain an '='.
            return text.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Select(p => new KeyValuePair<string, string>(p[0], p[1]));
        }

        private sealed class Settings : SettingsProvider
        {
            private readonly Dictionary<string, string> values;

            public Settings(string text)
            {
                // ToDictionary throws on a repeated key, so each setting may appear only once in
                // the text.
                this.values = Pairs(text).ToDictionary(p => p.Key, p => p.Value);
            }

            protected override object GetValueInternal(string valueName, object defaultValue)
            {
                // Names missing from the text return the caller's default value.
                return this.values.TryGetValue(valueName, out string value) ? value : defaultValue;
            }
        }

        /// <summary>
        /// Adds no headers, no bearer authentication and no path or query overrides, so requests go
        /// to the client's own URIs.
        /// </summary>
        private sealed class Customization : IRequestCustomization
        {
            public NameValueCollection CustomHeaders { get; } = new NameValueCollection();

            public bool EnableBearerAuthentication => false;

            public string GetUriOverridePath<TResponse>(Request<TResponse> request, Uri requestUri) where TResponse : Response => null;

            public string GetUriOverrideQuery<TResponse>(Request<TResponse> request, string instanceId) where TResponse : Response => null;
        }
    }
}
