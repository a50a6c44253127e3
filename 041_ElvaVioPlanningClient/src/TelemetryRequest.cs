using System;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Base of the requests that post one telemetry record to the application metrics log; the
    /// record is the JSON body.
    /// </summary>
    public abstract class TelemetryRequest : JsonRequest<JsonResponse>
    {
        /// <summary>
        /// Gets the kind of record, written as "type".
        /// </summary>
        [JsonPropertyName("type")]
        [JsonPropertyOrder(0)]
        public abstract string RecordType { get; }

        [JsonPropertyName("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonPropertyName("companyCode")]
        public string CompanyCode { get; set; }

        [JsonPropertyName("correlationId")]
        public string CorrelationId { get; set; }

        [JsonPropertyName("productName")]
        public string ProductName { get; set; }
    }

    /// <summary>
    /// Records the use of a feature.
    /// </summary>
    public class FeatureRequest : TelemetryRequest
    {
        public override string RecordType => "Usage";

        [JsonPropertyName("actionOrigin")]
        public string ActionOrigin { get; set; }

        [JsonPropertyName("featureName")]
        public string FeatureName { get; set; }
    }

    /// <summary>
    /// Records the environment the product runs in.
    /// </summary>
    public class EnvironmentRequest : TelemetryRequest
    {
        public override string RecordType => "Environment";

        [JsonPropertyName("productVersion")]
        public string ProductVersion { get; set; }

        [JsonPropertyName("officeApp")]
        public string OfficeApp { get; set; }

        [JsonPropertyName("officeVersion")]
        public string OfficeVersion { get; set; }

        [JsonPropertyName("windowsVersion")]
        public string WindowsVersion { get; set; }

        [JsonPropertyName("officeBitness")]
        public string OfficeBitness { get; set; }

        [JsonPropertyName("officeChannel")]
        public string OfficeChannel { get; set; }

        [JsonPropertyName("installationType")]
        public string InstallationType { get; set; }
    }
}
