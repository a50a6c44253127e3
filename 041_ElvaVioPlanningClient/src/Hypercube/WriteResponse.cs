/*
 * Result of a hypercube write: the dimension sets that come back and, on failure, the error
 * details. Either property is skipped in the JSON when it is null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Hypercube;

public class WriteResponse : JsonResponse
{
    private const string DimensionSetsPropertyName = "dimensionSets";
    private const string ErrorDetailsPropertyName = "errorDetails";

    [JsonPropertyName(DimensionSetsPropertyName)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public System.Collections.ObjectModel.Collection<DimensionSet> DimensionSets { get; }

    [JsonPropertyName(ErrorDetailsPropertyName)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public WriteResponseError? Error { get; internal set; }

    /// <summary>
    /// Used by the deserializer; when dimensionSets is absent, the property stays null despite its
    /// non-nullable type.
    /// </summary>
    [JsonConstructor]
    public WriteResponse(System.Collections.ObjectModel.Collection<DimensionSet>? dimensionSets, WriteResponseError error)
    {
        this.DimensionSets = dimensionSets!;
        Error = error;
    }

    /// <summary>
    /// Starts with an empty dimension set collection and no error.
    /// </summary>
    public WriteResponse()
    {
        this.DimensionSets = new System.Collections.ObjectModel.Collection<DimensionSet>();
    }
}
