using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// This class is used to get the data from Norlelix web api.
    /// </summary>
    /// <typeparam name="TResponse">The response data type of the web api to deserialize.</typeparam>
    public interface INorlelixApiDataProvider<TResponse> where TResponse : class
    {
        /// <summary>
        /// This method is used to get the JSON string from Norlelix web api.
        /// </summary>
        /// <param name="apiUrl">The URL of the web API to call.</param>
        /// <param name="tokenType">Token type to use in the request(Bearer, etc.).</param>
        /// <param name="token">The access token to call the API with.</param>
        /// <returns>Returns the deserialized response from Norlelix web api</returns>
        Task<NorlelixApiResponse<TResponse>> GetDataAsync(Uri? apiUrl, string? tokenType, string? token);
    }

    public abstract class NorlelixWebApiDataProvider<TResponse> : INorlelixApiDataProvider<TResponse> where TResponse : class
    {
        /// <summary>
        /// Each derived class supplies the JSON metadata used to read its own response type.
        /// </summary>
        protected abstract JsonTypeInfo<NorlelixApiResponse<TResponse>> JsonTypeInfo { get; }

        public async Task<NorlelixApiResponse<TResponse>> GetDataAsync(Uri apiUrl, string tokenType, string token)
        {
            if (apiUrl is null)
            {
                throw new ArgumentNullException(nameof(apiUrl));
            }

            if (string.IsNullOrEmpty(tokenType))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(tokenType));
            }

            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(token));
            }

            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(tokenType, token);

            using (var response = await client.GetAsync(apiUrl).ConfigureAwait(false))
            {
                // A failed status is only logged, not thrown. A JSON body is still parsed below,
                // so an error reply with JSON content reaches the caller as a typed result.
                if (!response.IsSuccessStatusCode)
                {
                    // The last path segment names the API in the log, e.g. "token" for
                    // ".../api/token". "unknown" is used when no segment is found.
                    Logger.WriteWarning("Unsuccessful response calling the {0} API. Response: {1} ({2})", apiUrl.Segments.LastOrDefault() ?? "unknown", response.StatusCode, response.ReasonPhrase);
                }

                // MediaType leaves out parameters, so "application/json; charset=utf-8" still
                // matches. Any other or missing content type skips parsing, whatever the status
                // code.
                if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    using Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                    return JsonSerializer.Deserialize(stream, JsonTypeInfo);
                }
            }
            // Reached whenever the reply has no JSON content, for success and failure alike.
            return null;
        }
    }
}
