using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Hypercube;

/// <summary>
/// One dimension of a hypercube: a model element type and, for custom dimensions, its id.
/// </summary>
[JsonConverter(typeof(DimensionJsonConverter))]
public class Dimension
{
    /// <summary>
    /// Gets or sets the id of the dimension (or attribute) within its element type.
    /// </summary>
    public string? Id { get; set; }

    /// <summary>
    /// Gets or sets the element type of the dimension.
    /// </summary>
    public ElementType ElementType { get; set; }
}
