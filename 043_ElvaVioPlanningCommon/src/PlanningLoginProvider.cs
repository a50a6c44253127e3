/*
 * Builds the connection form for this login, checks a connection's URIs and, when they pass, sets
 * up the credential factory and login URL used to sign in. GetConnectionPropertyMetadata lists an
 * instruction line and two required URL fields, filled from an existing connection only when it
 * has a name. SetConnectionInfo runs the base logic first, then requires a PlanningConnectionInfo
 * and sets CanLogIn from the URI checks. IsConnectionSupported accepts a null connection, or one
 * holding either of two property-key pairs. The settings provider given to the constructor is
 * shared by the field builder and by each PlanningConnectionInfo it creates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;

using HttpStatusCode = System.Net.HttpStatusCode;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Provides login experience for Adaptive Planning.
    /// </summary>
    public class PlanningLoginProvider : WebLoginProvider
    {
        /// <summary>
        /// Supplies the "PerformStandardUrlTest" flag, which defaults to true, and is passed to
        /// every PlanningConnectionInfo built here; the constructor does not check it for null.
        /// </summary>
        private readonly ISettingsProvider settingsProvider;
        /// <summary>
        /// A single static display object shared by all instances, holding the label, the accent
        /// color and the connection-management texts.
        /// </summary>
        private static readonly LoginDisplay loginDisplay = new LoginDisplay(Resources.PlanningLoginLabel, "#005CB9")
        {
            ManageConnectionsTitle = Resources.ManageConnectionsTitle,
            CreateNewConnectionButtonText = Resources.CreateNewConnectionButtonText,
        };

        // List of TLD Domains expected for this login provider.
        protected override IEnumerable<string> ExpectedDomains => PlanningConfiguration.ExpectedDomains;

        public override string Id => "planning";

        public override int SuggestedBrowserHeight => 330;

        public override int SuggestedBrowserWidth => 410;

        public override LoginDisplay LoginDisplay => PlanningLoginProvider.loginDisplay;

        public override int MinimumWindowHeight => 352;

        public override int MinimumWindowWidth => 366;

        public override WebLoginMode WebLoginMode => WebLoginMode.Default;

        /// <summary>
        /// Given to both URL fields as the status codes their verification accepts, so a test
        /// request answered with 500 or 401 can still pass.
        /// </summary>
        private static readonly HttpStatusCode[] verificationStatusCodes =
        {
            HttpStatusCode.InternalServerError,
            HttpStatusCode.Unauthorized,
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningLoginProvider"/> class.
        /// </summary>
        /// <param name="settingsProvider">A settings provider.</param>
        public PlanningLoginProvider(ISettingsProvider settingsProvider)
        {
            // These flags are set before any connection is assigned, so the base class sees the
            // metadata, multi-connection and add-button support from the start.
            this.HasConnectionPropertyMetadata = true;
            this.AreMultipleConnectionsSupported = true;
            this.AllowsConnectionSelection = true;
            this.ShowAddNewConnectionButton = true;
            this.settingsProvider = settingsProvider;
        }

        public override IEnumerable<ConnectionPropertyMetadata> GetConnectionPropertyMetadata()
        {
            // Passing null means neither URL field gets a prefilled Value.
            return GetConnectionPropertyMetadata(null);
        }

        public override IEnumerable<ConnectionPropertyMetadata> GetConnectionPropertyMetadata(
            ConnectionInfo connectionInfo)
        {
            // A connection with no Name, or a null connection, is not wrapped, so info stays null
            // and both field values come out null.
            var info = connectionInfo?.Name == null
                ? null
                : new PlanningConnectionInfo(connectionInfo, this.settingsProvider);

            // Element order is instruction text, then the API URL (DisplayOrder 1), then the
            // authorization URL (DisplayOrder 2). Only the API URL field carries a regex limiting
            // it to protocol and host.
            return new[]
            {
                // Login instructions.
                new ConnectionPropertyMetadata(
                    Resources.AdaptivePlanningConnectionDefinitionInstructionText),

                // AOC API URL
                new UrlConnectionPropertyMetadata(
                    "PlanningApiUrl",
                    Resources.PlanningApiUrlLabel,
                    Resources.PlanningApiUrlDescription,
                    false,
                    false)
                { DisplayOrder = 1, IsRequired = true, 
                    PerformStandardUrlTest = this.settingsProvider.GetValue("PerformStandardUrlTest", true),
                    ValidationRegex = UrlConnectionPropertyMetadata.ProtocolAndHostOnlyUrlRegex,
                    RegexValidationFailureMessage = Resources.PlanningApiUrlFailValidationMessage,
                    AcceptableVerificationStatusCodes = verificationStatusCodes,
                    AcceptableDomains = this.ExpectedDomains,
                    Value = info?.GetPropertyValue("PlanningApiUrl"),
                },

                // Planning Authentication URL
                new UrlConnectionPropertyMetadata(
                    "PlanningAuthorizationUrl",
                    Resources.PlanningAuthorizationUrlLabel,
                    Resources.PlanningAuthenticationUrlDescription)
                { DisplayOrder = 2, IsRequired = true,
                    PerformStandardUrlTest = this.settingsProvider.GetValue("PerformStandardUrlTest", true),
                    AcceptableVerificationStatusCodes = verificationStatusCodes,
                    AcceptableDomains = this.ExpectedDomains,
                    Value = info?.GetPropertyValue("PlanningAuthorizationUrl"),
                },
            };
        }

        public override async Task SetConnectionInfo(ConnectionInfo connectionInfo)
        {
            // The base call runs before the type check, so it has already taken effect when a
            // wrong type throws below.
            await base.SetConnectionInfo(connectionInfo).ConfigureAwait(false);

            if (!(connectionInfo is PlanningConnectionInfo info))
            {
                throw new ArgumentException(
                    "Value should be of type PlanningConnectionInfo.",
                    nameof(connectionInfo));
            }

            // Each URI must be present and either be the default or lie in an expected domain. For
            // example, a default API URI with a login URL outside the expected domains sets
            // CanLogIn to false.
            if (info.DataSourceUri != null
                && (info.IsDefaultApiUri || IsExpectedDomain(info.DataSourceUri))
                && info.LoginUrl != null
                && (info.IsDefaultAuthUrl || IsExpectedDomain(info.LoginUrl)))
            {
                // Has service uri
                // Has properly set auth uri
                // All of the URIs are from the expected domain
                PlanningWebCredentialFactory planningWebCredentialFactory 
                    = new PlanningWebCredentialFactory(info.LoginUrl);
                    // The factory rewrites the path to "app" and adds the "ra" and "ra_no_logo"
                    // query flags, so the provider's LoginUrl differs from info.LoginUrl.
                    this.CredentialFactory = planningWebCredentialFactory;
                    this.LoginUrl = planningWebCredentialFactory.LoginUrl;
                    this.CanLogIn = true;
            }
            else
            {
                // CredentialFactory and LoginUrl keep whatever values an earlier call left.
                this.CanLogIn = false;
            }
        }

        public override bool IsConnectionSupported(ConnectionInfo connection)
        {
            // A null connection counts as supported.
            return connection == null || HasRequiredProperties(connection.Properties);
        }

        private static bool HasRequiredProperties(IEnumerable<ConnectionProperty> properties)
        {
            var hasApiUrl = false;
            var hasAuthUrl = false;
            var hasDataSource = false;
            var hasLoginUrl = false;

            // Iterate once over the connection properties.
            foreach (var prop in properties)
            {
                // Keys must match exactly, with case. Repeated keys do no harm, and a null
                // property sequence throws when the loop starts.
                switch (prop.Key)
                {
                    case "PlanningApiUrl":
                        hasApiUrl = true;
                        break;
                    case "PlanningAuthorizationUrl":
                        hasAuthUrl = true;
                        break;
                    case "DataSourceUri":
                        hasDataSource = true;
                        break;
                    case "LoginUrl":
                        hasLoginUrl = true;
                        break;
                }
            }

            // Either pair alone is enough, but keys from different pairs are not: {DataSourceUri,
            // LoginUrl} gives true, while {PlanningApiUrl, LoginUrl} gives false.
            return (hasApiUrl && hasAuthUrl) || (hasDataSource && hasLoginUrl);
        }
    }
}
