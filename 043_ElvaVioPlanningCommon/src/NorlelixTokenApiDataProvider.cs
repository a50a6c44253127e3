/*
 * Gives its web API base class the System.Text.Json metadata for reading a token-exchange reply.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Calls the token exchange API and reads its reply.
    /// </summary>
    public class NorlelixTokenApiDataProvider : NorlelixWebApiDataProvider<NorlelixTokenApiData>
    {
        /// <summary>
        /// Looked up once from the default options and cast to the generic metadata type the base
        /// class asks for.
        /// </summary>
        private static readonly JsonTypeInfo<NorlelixApiResponse<NorlelixTokenApiData>> typeInfo =
            (JsonTypeInfo<NorlelixApiResponse<NorlelixTokenApiData>>)JsonSerializerOptions.Default.GetTypeInfo(typeof(NorlelixApiResponse<NorlelixTokenApiData>));

        protected override JsonTypeInfo<NorlelixApiResponse<NorlelixTokenApiData>> JsonTypeInfo => typeInfo;
    }
}
