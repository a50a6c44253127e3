/*
 * Supplies a web login provider that describes the fields a user fills in to define a connection,
 * checks a saved connection, and prepares OAuth login once that connection is complete.
 * GetConnectionPropertyMetadata builds the editable fields, prefilled from an existing connection
 * and shaped by settings for URL validation bypass and implicit grant. SetConnectionInfo reuses
 * those same fields to validate a connection, then picks a credential exchanger by data source and
 * builds a NorlelixWebCredentialFactory whose LoginUrl becomes the provider's. The settings
 * provider given to the constructor is consulted at each of these steps. Data sources are
 * optional: without them no data source field is shown and a new PlanningCredentialExchanger is
 * used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    public class NorlelixLoginProvider : WebLoginProvider
    {
        public const string NorlelixBlueColorHex = "#005CB9";
        public const string AllowImplicitGrantSettingsKey = "AllowImplicitGrant";

        private const string FinancialsPkceClientName = "OfficeConnect for Financials PKCE Client";
        private const string PlanningPkceClientName = "OfficeConnect PKCE Client";
        /// <summary>
        /// Exactly 48 letters, digits or underscores, which agrees with the client id field's
        /// MaxLength of 48.
        /// </summary>
        private static readonly Regex clientIdRegex = new Regex(@"^\w{48}$");
        /// <summary>
        /// Accepts an API path such as /api/v1/tenant or /x/ccx/api/v12/tenant, with any number of
        /// prefix segments before ccx, a version of one to four digits and a last segment of
        /// lowercase letters, digits, hyphens or underscores; any path under /wday/opa/ also
        /// passes.
        /// </summary>
        private static readonly Regex apiUrlPathRegex = new Regex(@"^\/(api|([a-zA-Z0-9\-_]+\/)*ccx\/api)\/v\d{1,4}\/[a-z0-9\-_]+$|^\/(wday\/opa\/.*)$");
        /// <summary>
        /// One segment followed by /authorize: /tenant1/authorize matches, while /a/b/authorize and
        /// /Tenant/authorize do not.
        /// </summary>
        private static readonly Regex authorizationUrlPathRegex = new Regex(@"^\/[a-z0-9-_]+\/authorize$");
        /// <summary>
        /// Both URL fields get this list unless URL validation is bypassed.
        /// </summary>
        private static readonly string[] acceptableUrlDomains = { "norlelix.com", "mynorlelix.com", "norlelix.net", "norlelixeducation.com", "norlelixsuv.com", "tenant-host-a.example", "tenant-host-b.example", "mynorlelix.net", "salessuvnorlelix.com", "tenant-host-c.example", "mynorlelixgov.com", "tenant-host-d.example" };
        private static readonly LoginDisplay loginDisplay = new LoginDisplay(Resources.NorlelixLoginLabel, NorlelixBlueColorHex) { ManageConnectionsTitle = Resources.ManageConnectionsTitle, NewConnectionButtonText = Resources.NorlelixNewConnectionText };

        /// <summary>
        /// Both this field and dataSources stay null when the settings-only constructor is used,
        /// which removes the data source field and the data source lookup in
        /// GetCredentialExchanger.
        /// </summary>
        private readonly DataSourceItem defaultDataSource;
        private readonly IEnumerable<DataSourceItem> dataSources;
        private readonly ISettingsProvider settingsProvider;

        /// <summary>
        /// Leaves dataSources and defaultDataSource null; the flags set here configure the base
        /// provider for multiple connections and for login that redirects to a custom protocol.
        /// </summary>
        public NorlelixLoginProvider(ISettingsProvider settingsProvider)
        {
            this.settingsProvider = Throw.IfNull(settingsProvider, nameof(settingsProvider));
            HasConnectionPropertyMetadata = true;
            LoginPageNavigationErrorMessage = Resources.NorlelixLoginPageNavigationError;
            CustomProtocolScheme = "officeconnect";
            RedirectsToCustomProtocol = true;
            AreMultipleConnectionsSupported = true;
            AllowsConnectionSelection = true;
            ShowAddNewConnectionButton = false;
        }

        /// <summary>
        /// Runs the settings constructor first, then requires a non-empty data source list and a
        /// non-null default; the default is not required to appear in the list.
        /// </summary>
        public NorlelixLoginProvider(DataSourceItem defaultSource, IEnumerable<DataSourceItem> dataSources, ISettingsProvider settingsProvider) : this(settingsProvider)
        {
            this.dataSources = Throw.IfNullOrEmpty(dataSources, nameof(dataSources));
            defaultDataSource = defaultSource ?? throw new ArgumentNullException(nameof(defaultSource));
        }

        public override string Id => "norlelix";
        public override LoginDisplay LoginDisplay => loginDisplay;
        public override int SuggestedBrowserHeight => 670;
        public override int SuggestedBrowserWidth => 500;
        public override int MinimumWindowHeight => 305;
        public override int MinimumWindowWidth => 340;
        public override WebLoginMode WebLoginMode => WebLoginMode.BodyOAuth;

        /// <summary>
        /// Passing null leaves every field empty, preselects the default data source and turns PKCE
        /// on.
        /// </summary>
        public override IEnumerable<ConnectionPropertyMetadata> GetConnectionPropertyMetadata()
        {
            return GetConnectionPropertyMetadata(null);
        }

        /// <summary>
        /// Builds new metadata objects on each call. SetConnectionInfo also calls this to validate
        /// a connection, so any rule added to a field here changes which connections can log in.
        /// </summary>
        public override IEnumerable<ConnectionPropertyMetadata> GetConnectionPropertyMetadata(ConnectionInfo connectionInfo)
        {
            var connection = (connectionInfo == null ? null : new PlanningConnectionInfo(connectionInfo, settingsProvider));
            var planningConfiguration = new PlanningConfiguration(settingsProvider);
            // When set, both URL fields get the bypass flag and an empty domain list instead of
            // acceptableUrlDomains.
            bool bypassValidation = planningConfiguration.BypassUrlValidation;

            var instructionText = new ConnectionPropertyMetadata(Resources.NorlelixConnectionDefinitionInstructionText);
            var clientId = new TextConnectionPropertyMetadata("NorlelixClientId", Resources.NorlelixClientIdLabel, Resources.NorlelixClientIdDescription)
            {
                DisplayOrder = 2,
                IsRequired = true,
                ValidationRegex = clientIdRegex,
                RegexValidationFailureMessage = Resources.NorlelixClientIdFailedValidationMessage,
                Value = connection?.NorlelixClientId,
                MaxLength = 48
            };

            var baseUrl = new UrlConnectionPropertyMetadata("NorlelixRestApiUrl", Resources.NorlelixApiUrlLabel, Resources.NorlelixApiUrlDescription, bypassValidation)
            {
                DisplayOrder = 3,
                IsRequired = true,
                PerformStandardUrlTest = settingsProvider.GetValue("PerformStandardUrlTest", true),
                AcceptableVerificationStatusCodes = new HttpStatusCode[] { // Accept these HTTP status codes as "valid"
                    HttpStatusCode.InternalServerError,
                    HttpStatusCode.Unauthorized
                },
                ValidationRegex = apiUrlPathRegex,
                RegexValidationFailureMessage = Resources.NorlelixRestApiUrlFailedValidationMessage,
                AcceptableDomains = (bypassValidation ? Array.Empty<string>() : acceptableUrlDomains),
                Value = connection?.NorlelixRestApiUrl?.AbsoluteUri
            };

            var authorizationUrl = new UrlConnectionPropertyMetadata("NorlelixAuthorizationUrl", Resources.NorlelixAuthorizationUrlLabel, Resources.NorlelixAuthorizationUrlDescription, bypassValidation)
            {
                DisplayOrder = 4,
                IsRequired = true,
                ValidationRegex = authorizationUrlPathRegex,
                RegexValidationFailureMessage = Resources.NorlelixAuthorizationUrlFailedValidationMessage,
                AcceptableDomains = (bypassValidation ? Array.Empty<string>() : acceptableUrlDomains),
                Value = connection?.NorlelixAuthorizationUrl?.AbsoluteUri
            };

            List<ConnectionPropertyMetadata> connectionProperties;
            // Without data sources the list has no field with DisplayOrder 1, and the first
            // ordered field is the client id.
            if (dataSources.IsNullOrEmpty())
            {
                connectionProperties = new List<ConnectionPropertyMetadata> { instructionText, clientId, baseUrl, authorizationUrl };
            }
            else
            {
                // A connection whose DataAdapterId matches no item, or no connection at all, gets
                // defaultDataSource preselected.
                var currentDataSource = (connection == null ? defaultDataSource : dataSources.FirstOrDefault(i => i.Value == connection.DataAdapterId) ?? defaultDataSource);
                var dataSourceProperty = new DataSourceConnectionPropertyMetaData(
                    "DataAdapterId",
                    Resources.NorlelixDataSourceLabel,
                    new ListItemCollection<int, string>(dataSources))
                {
                    DisplayOrder = 1,
                    IsRequired = true,
                    Value = currentDataSource
                };

                connectionProperties = new List<ConnectionPropertyMetadata> { instructionText, dataSourceProperty, clientId, baseUrl, authorizationUrl };
            }

            // The PKCE toggle is added only when AllowImplicitGrant is true; it reads the
            // connection's IsPkceConnection and defaults to on for a new connection.
            bool allowImplicitGrant = settingsProvider.GetValue<bool>(AllowImplicitGrantSettingsKey);
            if (allowImplicitGrant)
            {
                var usePkceProperty = new BooleanConnectionPropertyMetadata("NorlelixUsePkce", Resources.NorlelixUsePkceLabel, null)
                {
                    DisplayOrder = 5,
                    IsRequired = false,
                    Value = connection?.IsPkceConnection ?? true
                };
                connectionProperties.Add(usePkceProperty);
            }

            return connectionProperties;
        }

        public override async Task SetConnectionInfo(ConnectionInfo connectionInfo)
        {
            // ConnectionPropertyMetadataIsValid later checks keys on the provider's ConnectionInfo
            // property rather than on this argument.
            await base.SetConnectionInfo(connectionInfo).ConfigureAwait(false);

            // Only PlanningConnectionInfo carries the typed client id and URLs read below; any
            // other type throws after the base call has already run.
            if (!(connectionInfo is PlanningConnectionInfo planningConnectionInfo))
            {
                throw new ArgumentException("Value should be of type PlanningConnectionInfo.", nameof(connectionInfo));
            }

            // The cheap presence check runs first, so field validation, which can include URL
            // tests, is skipped for incomplete connections.
            bool canLogIn = planningConnectionInfo.NorlelixAuthorizationUrl != null &&
                               planningConnectionInfo.NorlelixRestApiUrl != null &&
                               !string.IsNullOrEmpty(planningConnectionInfo.NorlelixClientId);

            if (canLogIn)
            {
                canLogIn = await ConnectionPropertyMetadataIsValid(this, connectionInfo).ConfigureAwait(false);
            }

            // When login is not possible, CredentialFactory and LoginUrl keep whatever values they
            // held before.
            this.CanLogIn = canLogIn;

            if (canLogIn)
            {
                // The exchanger is pointed at the REST API URL before the credential factory is
                // built around it.
                var credentialExchanger = GetCredentialExchanger(connectionInfo);
                credentialExchanger.SetRequest(planningConnectionInfo.NorlelixRestApiUrl);

                // Null for PKCE connections; otherwise a provider that requests client details
                // from the API.
                var apiClientDetailsProvider = BuildApiClientDetailsProvider(planningConnectionInfo);

                var credentialFactory = new NorlelixWebCredentialFactory(credentialExchanger, planningConnectionInfo, new HttpClientFactory(), apiClientDetailsProvider);
                CredentialFactory = credentialFactory;
                LoginUrl = credentialFactory.LoginUrl;
            }
        }

        /// <summary>
        /// A null connection counts as supported; for any other connection only the presence of the
        /// three property keys is checked, not their values.
        /// </summary>
        public override bool IsConnectionSupported(ConnectionInfo connection)
        {
            return connection == null || HasRequiredProperties(connection.Properties);
        }

        private static bool HasRequiredProperties(IEnumerable<ConnectionProperty> properties)
        {
            var isClientIdSpecified = false;
            var isBaseUrlSpecified = false;
            var isAuthorizationUrlSpecified = false;

            foreach (var connectionProperty in properties)
            {
                switch (connectionProperty.Key)
                {
                    case "NorlelixClientId":
                        isClientIdSpecified = true;
                        break;

                    case "NorlelixAuthorizationUrl":
                        isAuthorizationUrlSpecified = true;
                        break;

                    case "NorlelixRestApiUrl":
                        isBaseUrlSpecified = true;
                        break;
                }
            }

            return isClientIdSpecified && isBaseUrlSpecified && isAuthorizationUrlSpecified;
        }

        /// <summary>
        /// Resolution order: the data source whose Value equals the connection's DataAdapterId,
        /// then defaultDataSource, then a new PlanningCredentialExchanger built from settings. The
        /// last is reached only after the settings-only constructor, because the other constructor
        /// rejects a null default.
        /// </summary>
        private ICredentialExchanger GetCredentialExchanger(ConnectionInfo connectionInfo)
        {
            var currentDataSource = dataSources?.FirstOrDefault(_ => _.Value == connectionInfo.DataAdapterId);

            if (currentDataSource == null)
            {
                if (defaultDataSource != null)
                {
                    return defaultDataSource.CredentialExchanger;
                }

                return new PlanningCredentialExchanger(settingsProvider);
            }

            return currentDataSource.CredentialExchanger;
        }

        /// <summary>
        /// Checks run one after another. The method returns false at the first required field whose
        /// key the provider's ConnectionInfo holds and whose check reports errors other than
        /// warnings. Metadata that is not IValueConnectionPropertyMetadata, such as the instruction
        /// text, is skipped, and an empty set yields true.
        /// </summary>
        private static async Task<bool> ConnectionPropertyMetadataIsValid(NorlelixLoginProvider provider, ConnectionInfo connectionInfo)
        {
            var propertyMetadataCollection = provider.GetConnectionPropertyMetadata(connectionInfo)?.OfType<IValueConnectionPropertyMetadata>() ?? Enumerable.Empty<IValueConnectionPropertyMetadata>();

            foreach (var item in propertyMetadataCollection)
            {
                if (provider.ConnectionInfo.HasProperty(item.PropertyKey) && item.IsRequired)
                {
                    await item.CheckForErrors().ConfigureAwait(false);
                    if (item.HasErrors && !item.HasOnlyWarnings)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private static Uri BuildClientDetailsRequestUri(PlanningConnectionInfo planningConnectionInfo)
        {
            var uriBuilder = new UriBuilder(planningConnectionInfo.NorlelixRestApiUrl);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);

            var connectionType = ConnectionInfoTypeHelper.GetConnectionType(planningConnectionInfo);
            query["client_name"] = (connectionType == ConnectionType.Financials ? FinancialsPkceClientName : PlanningPkceClientName);

            uriBuilder.Query = query.ToString();

            return uriBuilder.Uri;
        }

        /// <summary>
        /// PKCE connections get no client details provider, so the credential factory receives
        /// null; otherwise the request goes to the REST API URL with the client_name query added.
        /// </summary>
        private static ApiClientDetailsProvider BuildApiClientDetailsProvider(PlanningConnectionInfo planningConnectionInfo)
        {
            if (planningConnectionInfo.IsPkceConnection)
            {
                return null;
            }

            var requestUri = BuildClientDetailsRequestUri(planningConnectionInfo);

            var request = new AuthClientDetailsRequest(requestUri, new AuthClientApiDataProvider());
            return new ApiClientDetailsProvider(request);
        }
    }
}
