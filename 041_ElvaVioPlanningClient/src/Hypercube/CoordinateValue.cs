using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Hypercube;

/// <summary>
/// A value to write at an indexed coordinate; a null value clears the cell.
/// </summary>
public class CoordinateValue
{
    [JsonPropertyName("c")]
    public IndexedCoordinate Coordinate { get; }

    [JsonPropertyName("v")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string? Value { get; }

    [JsonConstructor]
    public CoordinateValue(IndexedCoordinate coordinate, string? value)
    {
        this.Coordinate = coordinate;
        this.Value = value;
    }
}
