using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Turns log and metric records into the one-line JSON the log endpoint takes: camel-case
    /// names, no null properties.
    /// </summary>
    internal static class MessageJsonSerializer
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };

        /// <summary>
        /// Serializes the record by its runtime type, so the properties of derived records are
        /// written too.
        /// </summary>
        public static string ToJson(object message)
        {
            return JsonSerializer.Serialize(message, message?.GetType() ?? typeof(object), options);
        }
    }
}
