using System;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Base class for planning web requests
    /// </summary>
    public abstract class NorlelixWebRequest<TResponse>
        where TResponse : class
    {
        private readonly Uri baseApiUrl;
        private readonly INorlelixApiDataProvider<TResponse> provider;
        private Uri apiUrl;

        /// <summary>
        /// API name appended as the last segment of the request path
        /// </summary>
        protected abstract string ApiName { get; }

        /// <summary>
        /// API path represents endpoints of the api to the requested data provider.
        /// E.g. "/planning/2.0/discovery/v1/lookup/cloudRelease"
        /// </summary>
        protected abstract string ApiPath { get; }

        /// <summary>
        /// Initialize this class.
        /// </summary>
        /// <param name="baseApiUrl">Api url</param>
        /// <param name="provider">Data provider</param>
        /// <exception cref="ArgumentNullException">Thrown when baseApiUrl is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown when provider is null.</exception>
        protected NorlelixWebRequest(Uri baseApiUrl, INorlelixApiDataProvider<TResponse> provider)
        {
            this.baseApiUrl = baseApiUrl ?? throw new ArgumentNullException(nameof(baseApiUrl));
            this.provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        /// <summary>
        /// Get data asynchronously.
        /// </summary>
        /// <returns>The API response</returns>
        public async Task<NorlelixApiResponse<TResponse>> GetDataAsync(string tokenType, string token)
        {
            return await this.provider.GetDataAsync(this.GetApiUrl(), tokenType, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the first item of api response data
        /// </summary>
        /// <param name="tokenType">Tenant provided token type to indicate which auth token is required</param>
        /// <param name="token">Tenant provided token</param>
        /// <returns>Return the first item of the data</returns>
        public async Task<TResponse> GetSingleItemAsync(string tokenType, string token)
        {
            var result = await this.GetDataAsync(tokenType, token).ConfigureAwait(false);

            // Null when the response, its data or the first item is missing, including when the
            // data is empty.
            return result?.Data?.FirstOrDefault();
        }

        /// <summary>
        /// Get API Url
        /// </summary>
        /// <returns>A new API Url</returns>
        private Uri GetApiUrl()
        {
            // The address is built once and reused, since the base address, ApiPath and ApiName do
            // not change after construction.
            if (this.apiUrl != null)
            {
                return this.apiUrl;
            }

            var apiUriBuilder = new UriBuilder(this.baseApiUrl);
            // Room for every base segment plus two slots: ApiPath after "api/" and ApiName at the
            // end. Unfilled slots stay null, and String.Concat treats them as empty.
            string[] segments = new string[this.baseApiUrl.Segments.Length + 2];

            int apiPathAppenedMoreThanOnceInCaseOfGatewayUrls = 0;

            for (int idx = 0; idx < this.baseApiUrl.Segments.Length; idx++)
            {
                segments[idx + apiPathAppenedMoreThanOnceInCaseOfGatewayUrls] = this.baseApiUrl.Segments[idx];
                if (this.baseApiUrl.Segments[idx] == "api/")
                {
                    segments[idx + apiPathAppenedMoreThanOnceInCaseOfGatewayUrls++ + 1] =
                        string.IsNullOrEmpty(this.ApiPath) || this.ApiPath.EndsWith('/') ? this.ApiPath : this.ApiPath + "/";
                }
            }

            // The last slot always holds ApiName, joined with a slash only when the last filled
            // segment lacks a trailing one. With "/planning/x" as ApiPath, the path ends
            // "/planning/x/" plus ApiName.
            segments[segments.Length - 1] = segments.Last(s => !string.IsNullOrEmpty(s)).EndsWith('/') ? this.ApiName : "/" + this.ApiName;

            apiUriBuilder.Path = String.Concat(segments);
            this.apiUrl = apiUriBuilder.Uri;

            return this.apiUrl;
        }
    }
}
