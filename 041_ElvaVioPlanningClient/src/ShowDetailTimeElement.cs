using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// A time filter element that is a complex period, such as the period to date as of a point.
    /// </summary>
    public class ShowDetailTimeElement : ShowDetailElement
    {
        [JsonPropertyName("asOf")]
        [JsonPropertyOrder(3)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string AsOf { get; set; }

        [JsonPropertyName("stratumId")]
        [JsonPropertyOrder(4)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string StratumId { get; set; }

        [JsonPropertyName("complexType")]
        [JsonPropertyOrder(5)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string ComplexType { get; set; }
    }
}
