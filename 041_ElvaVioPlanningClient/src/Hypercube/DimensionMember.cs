using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Hypercube;

/// <summary>
/// One member of a dimension set, addressed by its index in the set.
/// </summary>
public class DimensionMember
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    /// <summary>
    /// Gets or sets whether the member is taken as a rollup; null leaves it to the service.
    /// </summary>
    [JsonPropertyName("isRollUp")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? IsRollUp { get; set; }
}
