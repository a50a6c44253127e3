/*
 * Wraps an indexed coordinate for a lock request; it is serialized under the short JSON name c.
 */
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Hypercube;

public class LockRequestCoordinate
{
    [JsonPropertyName("c")]
    public IndexedCoordinate Coordinate { get; }

    public LockRequestCoordinate(IndexedCoordinate coordinate)
    {
        this.Coordinate = coordinate;
    }
}
