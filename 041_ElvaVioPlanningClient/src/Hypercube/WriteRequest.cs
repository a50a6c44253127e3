/*
 * Request that writes values to the hypercube. It sends dimension sets and indexed coordinate
 * values, and uses the client's common JSON options rather than the lock options.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

using ElvaVio.Common;
using ElvaVio.Planning.Client.Hypercube.Values;

namespace ElvaVio.Planning.Client.Hypercube;

public class WriteRequest : JsonRequest<WriteResponse>
{
    [JsonIgnore]
    public override System.Text.Json.JsonSerializerOptions JsonSerializerOptions => JsonSerialization.CommonOptions;

    [JsonPropertyName("dimensionSets")]
    public Collection<DimensionSet> DimensionSets { get; }

    [JsonPropertyName("indexedCoordinates")]
    public Collection<CoordinateValue> CoordinateValues { get; }

    /// <summary>
    /// The constructor parameters match the property names, so System.Text.Json can bind them when
    /// it deserializes a request.
    /// </summary>
    [JsonConstructor]
    public WriteRequest(Collection<DimensionSet> dimensionSets, Collection<CoordinateValue> coordinateValues)
    {
        this.DimensionSets = dimensionSets;
        this.CoordinateValues = coordinateValues;
    }

    /// <summary>
    /// Returns true for every HTTP response, so the body of a failed write is also deserialized
    /// into a WriteResponse.
    /// </summary>
    protected override bool ShouldDeserializeNonSuccessfulHttpResponse(HttpResponseMessage httpResponse) => true;
}
