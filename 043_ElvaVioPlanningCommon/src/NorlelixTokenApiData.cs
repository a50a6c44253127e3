/*
 * Holds a token response read with System.Text.Json; the attributes map camelCase JSON keys onto
 * these properties, so aocToken fills Token and uid fills UserId, and keys missing from the JSON
 * leave the defaults.
 */
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Common
{
    public class NorlelixTokenApiData
    {
        [JsonPropertyName("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonPropertyName("statusCode")]
        public int StatusCode { get; set; }

        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("aocToken")]
        public string Token { get; set; }

        [JsonPropertyName("uid")]
        public string UserId { get; set; }

        [JsonPropertyName("planningApiUrl")]
        public string PlanningApiUrl { get; set; }

        [JsonPropertyName("dataSourceUri")]
        public string DataSourceUri { get; set; }
    }
}
