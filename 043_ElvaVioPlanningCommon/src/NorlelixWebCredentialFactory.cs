using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Signs in through the OAuth authorization page of the connection: the login page redirects
    /// to the add-in's own scheme with either an access token (implicit grant) or a code that is
    /// exchanged for one (PKCE). The access token is then exchanged for the planning credential.
    /// For an implicit-grant connection the PKCE client details are looked up after the sign-in
    /// and written to the connection, so that the next sign-in uses PKCE.
    /// </summary>
    public class NorlelixWebCredentialFactory : WebCredentialFactory
    {
        /// <summary>
        /// The address the authorization page redirects to; its scheme is the login provider's
        /// custom protocol.
        /// </summary>
        public const string RedirectUri = "officeconnect://oauth";

        private const string DefaultTokenType = "Bearer";

        private readonly ICredentialExchanger credentialExchanger;
        private readonly PlanningConnectionInfo connectionInfo;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly IApiClientDetailsProvider apiClientDetailsProvider;
        private readonly string codeVerifier;

        /// <param name="credentialExchanger">Exchanges the access token for the planning credential.</param>
        /// <param name="connectionInfo">The connection signed in to.</param>
        /// <param name="httpClientFactory">Creates the client that exchanges a PKCE code.</param>
        /// <param name="apiClientDetailsProvider">Looks up the PKCE client details; null when the connection already uses PKCE.</param>
        public NorlelixWebCredentialFactory(ICredentialExchanger credentialExchanger, PlanningConnectionInfo connectionInfo, IHttpClientFactory httpClientFactory, IApiClientDetailsProvider apiClientDetailsProvider)
        {
            this.credentialExchanger = Throw.IfNull(credentialExchanger, nameof(credentialExchanger));
            this.connectionInfo = Throw.IfNull(connectionInfo, nameof(connectionInfo));
            this.httpClientFactory = Throw.IfNull(httpClientFactory, nameof(httpClientFactory));
            this.apiClientDetailsProvider = apiClientDetailsProvider;

            if (connectionInfo.NorlelixAuthorizationUrl == null)
            {
                throw new ArgumentException("The connection has no authorization URL.", nameof(connectionInfo));
            }

            if (connectionInfo.IsPkceConnection)
            {
                this.codeVerifier = CreateCodeVerifier();
            }

            this.LoginUrl = this.BuildLoginUrl();
        }

        public override async Task<ICredential> CreateCredentialAsync(ICredentialSource credentialSource)
        {
            Throw.IfNull(credentialSource, nameof(credentialSource));
            var webCredential = Throw.IfNotOfType<WebCredentialSource>(credentialSource, nameof(credentialSource));

            NameValueCollection values = GetResponseValues(webCredential);

            string error = values["error"];
            if (!string.IsNullOrEmpty(error))
            {
                throw new LoginException(values["error_description"] ?? Resources.NorlelixLoginUnexpectedError, error);
            }

            string token = values["access_token"];
            string tokenType = values["token_type"];
            if (string.IsNullOrEmpty(token))
            {
                string code = values["code"];
                if (string.IsNullOrEmpty(code) || this.codeVerifier == null)
                {
                    return null;
                }

                (tokenType, token) = await this.ExchangeCodeAsync(code).ConfigureAwait(false);
            }

            if (string.IsNullOrEmpty(tokenType))
            {
                tokenType = DefaultTokenType;
            }

            ICredential credential = await this.credentialExchanger.GetCredentialAsync(tokenType, token).ConfigureAwait(false);

            if (credential != null && this.apiClientDetailsProvider != null)
            {
                IEnumerable<ConnectionProperty> details = await this.apiClientDetailsProvider.GetDetailsAsync(tokenType, token).ConfigureAwait(false);
                this.connectionInfo.UpdateProperties(details);
            }

            return credential;
        }

        public override ICredential CreateCredential(string credentialContent)
        {
            if (string.IsNullOrEmpty(credentialContent))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(credentialContent));
            }

            // Saved credentials are XML named after their type; anything else is read as a
            // planning credential, which also accepts JSON.
            TokenCredential credential = null;
            try
            {
                credential = XElement.Parse(credentialContent).ToTokenCredential();
            }
            catch (XmlException)
            {
            }

            if (credential == null)
            {
                var planningCredential = new PlanningTokenCredential();
                planningCredential.FromString(credentialContent);
                credential = planningCredential;
            }

            return credential;
        }

        public override ICredential CreateCredential(string credentialContent, ConnectionInfo info)
        {
            Throw.IfNull(info, nameof(info));

            var credential = this.CreateCredential(credentialContent) as TokenCredential;

            // A credential of the wrong kind for the connection (a planning credential on a
            // financials connection, say) can't be used.
            return credential != null && credential.IsValid(info) ? credential : null;
        }

        private Uri BuildLoginUrl()
        {
            var builder = new UriBuilder(this.connectionInfo.NorlelixAuthorizationUrl);
            NameValueCollection query = HttpUtility.ParseQueryString(builder.Query);
            query["response_type"] = this.codeVerifier != null ? "code" : "token";
            query["client_id"] = this.connectionInfo.NorlelixClientId;
            query["redirect_uri"] = RedirectUri;
            if (this.codeVerifier != null)
            {
                query["code_challenge"] = CreateCodeChallenge(this.codeVerifier);
                query["code_challenge_method"] = "S256";
            }

            builder.Query = query.ToString();
            return builder.Uri;
        }

        private async Task<(string TokenType, string Token)> ExchangeCodeAsync(string code)
        {
            Uri tokenUrl = this.connectionInfo.NorlelixTokenUrl;
            if (tokenUrl == null)
            {
                throw new LoginException(Resources.NorlelixLoginUnexpectedError);
            }

            var form = new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" },
                { "code", code },
                { "redirect_uri", RedirectUri },
                { "client_id", this.connectionInfo.NorlelixClientId },
                { "code_verifier", this.codeVerifier },
            };

            using (HttpClient client = this.httpClientFactory.CreateClient())
            using (var content = new FormUrlEncodedContent(form))
            using (HttpResponseMessage response = await client.PostAsync(tokenUrl, content).ConfigureAwait(false))
            {
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                JsonNode reply;
                try
                {
                    reply = string.IsNullOrEmpty(body) ? null : JsonNode.Parse(body);
                }
                catch (JsonException)
                {
                    reply = null;
                }

                string token = (string)reply?["access_token"];
                if (!response.IsSuccessStatusCode || string.IsNullOrEmpty(token))
                {
                    Logger.WriteWarning("The authorization code could not be exchanged. Response: {0} ({1})", response.StatusCode, response.ReasonPhrase);
                    throw new LoginException(Resources.NorlelixLoginUnexpectedError, (string)reply?["error"]);
                }

                return ((string)reply["token_type"], token);
            }
        }

        /// <summary>
        /// The values the authorization page handed back: those of the redirect address (its
        /// fragment for an implicit grant, its query for a code) and, when the page body is a JSON
        /// object, those of the body.
        /// </summary>
        private static NameValueCollection GetResponseValues(WebCredentialSource webCredential)
        {
            var values = new NameValueCollection();
            Uri pageUrl = webCredential.PageUrl;
            values.Add(HttpUtility.ParseQueryString(pageUrl.Query));
            if (!string.IsNullOrEmpty(pageUrl.Fragment))
            {
                values.Add(HttpUtility.ParseQueryString(pageUrl.Fragment.TrimStart('#')));
            }

            string body = webCredential.PageBody?.Trim();
            if (!string.IsNullOrEmpty(body) && body.StartsWith("{", StringComparison.Ordinal))
            {
                try
                {
                    if (JsonNode.Parse(body) is JsonObject json)
                    {
                        foreach (KeyValuePair<string, JsonNode> property in json)
                        {
                            if (property.Value is JsonValue value && value.TryGetValue(out string text))
                            {
                                values[property.Key] = text;
                            }
                        }
                    }
                }
                catch (JsonException)
                {
                    // A body that is not JSON carries no values.
                }
            }

            return values;
        }

        private static string CreateCodeVerifier()
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return ToBase64Url(bytes);
        }

        private static string CreateCodeChallenge(string verifier)
        {
            using (var sha = SHA256.Create())
            {
                return ToBase64Url(sha.ComputeHash(System.Text.Encoding.ASCII.GetBytes(verifier)));
            }
        }

        private static string ToBase64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
