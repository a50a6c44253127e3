using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Exchanges an authorization token for a Planning credential.
    /// </summary>
    /// <seealso cref="ElvaVio.Connection.ICredentialExchanger" />
    public class PlanningCredentialExchanger : ICredentialExchanger
    {
        private readonly ISettingsProvider settingsProvider;
        private readonly NorlelixAuthorizationApiResponseValidator validator = new PlanningAuthorizationApiResponseValidator();
        /// <summary>
        /// This stays null until SetRequest runs. GetCredentialAsync dereferences it, so SetRequest
        /// must come first.
        /// </summary>
        private NorlelixWebRequest<NorlelixTokenApiData> request;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningCredentialExchanger"/> class.
        /// </summary>
        /// <param name="settingsProvider">The settings provider.</param>
        public PlanningCredentialExchanger(ISettingsProvider settingsProvider)
        {
            this.settingsProvider = Throw.IfNull(settingsProvider, nameof(settingsProvider));
        }

        /// <summary>
        /// Asynchronously exchanges authorization code for Norlelix token.
        /// </summary>
        /// <param name="tokenType">Type of the token."Authorization Code"</param>
        /// <param name="token">The token.</param>
        /// <returns>Norlelix authentication token.</returns>
        /// <exception cref="NorlelixWebException"></exception>
        /// <exception cref="HttpRequestException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public async Task<ICredential> GetCredentialAsync(string tokenType, string token)
        {
            if (string.IsNullOrEmpty(tokenType))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(tokenType));
            }
            
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(token));
            }

            NorlelixApiResponse<NorlelixTokenApiData> response = await this.request.GetDataAsync(tokenType, token).ConfigureAwait(false);
            // Validation runs on the raw response before any data is read.
            this.validator.Validate(response);

            // Only the first data entry is used, and an empty list gives a null credential.
            NorlelixTokenApiData data = response?.Data.FirstOrDefault();

            if (data != null)
            {
                return Uri.TryCreate(data.PlanningApiUrl, UriKind.Absolute, out Uri uri)
                    ? new PlanningTokenCredential(data.Token, data.UserId, new PlanningConfiguration(this.settingsProvider).GetRelativeApiUrl(uri))
                    : (ICredential)new PlanningTokenCredential(data.Token, data.UserId);
            }

            return null;
        }

        /// <summary>
        /// Sets the token exchange request for the given endpoint.
        /// </summary>
        /// <param name="uri">The token exchange endpoint.</param>
        public void SetRequest(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            // Each call replaces the previous request, so the last endpoint set is the one used.
            this.request = new PlanningTokenExchangeRequest(uri, new NorlelixTokenApiDataProvider());
        }
    }
}
