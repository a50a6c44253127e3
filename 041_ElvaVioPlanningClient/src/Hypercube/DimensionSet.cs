using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Hypercube;

/// <summary>
/// A dimension with the members the coordinates refer to by index.
/// </summary>
public class DimensionSet
{
    [JsonPropertyName("dimension")]
    public Dimension Dimension { get; }

    [JsonPropertyName("members")]
    public Collection<DimensionMember> DimensionMembers { get; }

    [JsonConstructor]
    public DimensionSet(Dimension dimension, Collection<DimensionMember> dimensionMembers)
    {
        this.Dimension = dimension;
        this.DimensionMembers = dimensionMembers ?? new Collection<DimensionMember>();
    }
}
