using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Telemetry
{
    /// <summary>
    /// One measured step: its name, its time and any named results.
    /// </summary>
    public class PerformanceResult
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("time")]
        public long Time { get; set; }

        [JsonPropertyName("stringResults")]
        public IEnumerable<KeyValuePair<string, string>> StringResults { get; set; }

        [JsonPropertyName("numericResults")]
        public IEnumerable<KeyValuePair<string, long>> NumericResults { get; set; }
    }
}
