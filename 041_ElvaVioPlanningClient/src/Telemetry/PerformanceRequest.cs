using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Telemetry
{
    /// <summary>
    /// Records the timings measured while a container was processed.
    /// </summary>
    public class PerformanceRequest : TelemetryRequest
    {
        public override string RecordType => "Performance";

        [JsonPropertyName("containerId")]
        public string ContainerId { get; set; }

        [JsonPropertyName("results")]
        public IEnumerable<PerformanceResult> Results { get; set; }
    }
}
