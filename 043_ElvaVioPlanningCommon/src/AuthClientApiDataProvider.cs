/*
 * Gives its web API base class the System.Text.Json metadata for reading a client-details reply.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Calls the client details API and reads its reply.
    /// </summary>
    public class AuthClientApiDataProvider : NorlelixWebApiDataProvider<AuthClientApiData>
    {
        /// <summary>
        /// Looked up once from the default options and cast to the generic metadata type the base
        /// class asks for.
        /// </summary>
        private static readonly JsonTypeInfo<NorlelixApiResponse<AuthClientApiData>> typeInfo =
            (JsonTypeInfo<NorlelixApiResponse<AuthClientApiData>>)JsonSerializerOptions.Default.GetTypeInfo(typeof(NorlelixApiResponse<AuthClientApiData>));

        protected override JsonTypeInfo<NorlelixApiResponse<AuthClientApiData>> JsonTypeInfo => typeInfo;
    }
}
