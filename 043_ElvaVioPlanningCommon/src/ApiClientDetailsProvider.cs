/*
 * Fetches client authorization details through the injected web request and turns the first PKCE
 * entry into connection properties. GetDetailsAsync passes the token type and token to that
 * request. It returns an empty list when the HTTP call throws, when no data comes back, or when no
 * entry has the PKCE grant type. Entries are read into AuthClientApiData, and its Validate result
 * decides whether the four properties are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json.Serialization;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    public class ApiClientDetailsProvider : IApiClientDetailsProvider
    {
        private readonly NorlelixWebRequest<AuthClientApiData> authClientDetailsRequest;

        public ApiClientDetailsProvider(NorlelixWebRequest<AuthClientApiData> authClientDetailsRequest)
        {
            // Rejecting null here lets GetDetailsAsync use the request without checking it again.
            this.authClientDetailsRequest = authClientDetailsRequest ?? throw new ArgumentNullException(nameof(authClientDetailsRequest));
        }

        public async Task<IEnumerable<ConnectionProperty>> GetDetailsAsync(string tokenType, string token)
        {
            List<ConnectionProperty> connectionProperties = new List<ConnectionProperty>();

            NorlelixApiResponse<AuthClientApiData> result;
            try
            {
                // Only HttpRequestException is caught, so any other exception from the call
                // reaches the caller.
                result = await authClientDetailsRequest.GetDataAsync(tokenType, token).ConfigureAwait(false);
            }
            catch (System.Net.Http.HttpRequestException e)
            {
                Logger.LogExceptionWarning(e, "An error occurred calling the clientDetails API.");
                return connectionProperties;
            }

            // The null-conditional covers both a null response and a response whose Data is null.
            if (result?.Data == null)
            {
                Logger.WriteWarning("No data returned from the clientDetails API.");
                return connectionProperties;
            }

            Logger.WriteVerbose($"There were {result.Data.Count} items in the clientDetails response.");
            // Only the first PKCE entry is used; for grant types "X", "PKCE", "PKCE" the second
            // entry is picked.
            AuthClientApiData clientData = result.Data.FirstOrDefault(a => a.IsPkceGrantType);
            if (clientData == null)
            {
                Logger.WriteWarning("No PKCE client details found in the clientDetails response.");
                return connectionProperties;
            }

            // If any required value is blank, the caller gets an empty list rather than a partial
            // set.
            if (clientData.Validate())
            {
                connectionProperties.Add(new ConnectionProperty("NorlelixAuthorizationUrl", clientData.AuthorizationUrl));
                connectionProperties.Add(new ConnectionProperty("NorlelixClientId", clientData.ClientId));
                connectionProperties.Add(new ConnectionProperty("NorlelixRestApiUrl", clientData.RestApiUrl));
                // This always adds "True", because only PKCE entries get this far.
                connectionProperties.Add(new ConnectionProperty("NorlelixUsePkce", clientData.IsPkceGrantType.ToString()));
            }

            return connectionProperties;
        }
    }

    public class AuthClientApiData
    {
        [JsonPropertyName("authorizationEndpoint")]
        public string AuthorizationUrl { get; set; }

        [JsonPropertyName("workdayAPIEndpoint")]
        public string RestApiUrl { get; set; }

        [JsonPropertyName("clientId")]
        public string ClientId { get; set; }

        [JsonPropertyName("grantType")]
        public string GrantType { get; set; }

        /// <summary>
        /// The comparison is case-sensitive, so "pkce" does not count as PKCE.
        /// </summary>
        public bool IsPkceGrantType => GrantType == "PKCE";

        public bool Validate()
        {
            // GrantType is not checked here; PKCE selection happens before Validate is called.
            return !string.IsNullOrWhiteSpace(ClientId) 
                && !string.IsNullOrWhiteSpace(RestApiUrl) 
                && !string.IsNullOrWhiteSpace(AuthorizationUrl);
        }
    }
}
