using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Hypercube.Values;

/// <summary>
/// The coordinates a write error applies to.
/// </summary>
public class ErrorDetails
{
    [JsonPropertyName("coordinates")]
    public Collection<IndexedCoordinate> Coordinates { get; set; } = new Collection<IndexedCoordinate>();
}
