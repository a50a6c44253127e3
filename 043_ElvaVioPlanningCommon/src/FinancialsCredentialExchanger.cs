/*
 * Turns a login token into a FinancialsTokenCredential. A request must be installed with one of
 * the SetRequest overloads before GetCredentialAsync is called. The public overload builds a
 * FinancialTokenExchangeRequest from a base URI, and the internal one accepts any prepared
 * request. GetCredentialAsync sends the token type and token, runs the financial validator over
 * the response, then takes the user id and data source URI from the first data entry and fills in
 * the version.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ElvaVio.Common;

using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    public class FinancialsCredentialExchanger : ICredentialExchanger
    {
        private const string VersionToken = "{version}";

        private NorlelixWebRequest<NorlelixTokenApiData> request;
        private readonly NorlelixAuthorizationApiResponseValidator validator = new FinancialAuthorizationApiResponseValidator();
        private readonly string financialsApiVersion;

        public FinancialsCredentialExchanger(ISettingsProvider settingsProvider)
        {
            Throw.IfNull(settingsProvider, "settingsProvider");
            // Read once at construction; a missing value is not reported here but only when a
            // credential is requested.
            this.financialsApiVersion = settingsProvider.GetValue("FinancialsApiVersion");
        }

        public async Task<ICredential> GetCredentialAsync(string tokenType, string token)
        {
            if (string.IsNullOrEmpty(tokenType))
                throw new ArgumentException("Value can't be null or empty.", "tokenType");

            if (string.IsNullOrEmpty(token))
                throw new ArgumentException("Value can't be null or empty.", "token");

            if (string.IsNullOrEmpty(this.financialsApiVersion))
                throw new InvalidOperationException("Missing financials api version from common settings");

            NorlelixApiResponse<NorlelixTokenApiData> response = await this.request.GetDataAsync(tokenType, token).ConfigureAwait(false);
            this.validator.Validate(response);
            NorlelixTokenApiData data = response.Data[0];

            // Example: with FinancialsApiVersion set to v2, a data source URI ending in /{version}
            // becomes one ending in /v2 before the credential is built.
            return new FinancialsTokenCredential(token, data.UserId, new Uri(data.DataSourceUri.Replace(VersionToken, this.financialsApiVersion, StringComparison.Ordinal)));
        }

        public void SetRequest(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");

            this.request = new FinancialTokenExchangeRequest(uri, new NorlelixTokenApiDataProvider());
        }

        internal void SetRequest(NorlelixWebRequest<NorlelixTokenApiData> request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            this.request = request;
        }
    }
}
