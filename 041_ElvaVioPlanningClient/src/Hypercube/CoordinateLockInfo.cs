using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Hypercube;

/// <summary>
/// The lock of a coordinate: its code names one of the grid's lock mappings; no code means the
/// coordinate is writable.
/// </summary>
public class CoordinateLockInfo
{
    [JsonPropertyName("c")]
    public IndexedCoordinate Coordinate { get; }

    [JsonPropertyName("lockCode")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? LockCode { get; }

    [JsonConstructor]
    public CoordinateLockInfo(IndexedCoordinate coordinate, string? lockCode)
    {
        this.Coordinate = coordinate;
        this.LockCode = lockCode;
    }
}
