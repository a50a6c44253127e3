/*
 * Serializer options for the lock calls: a copy of the client's common options, plus string enums
 * and the converters for lock requests, lock responses, lock details and dimensions.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Hypercube.Lock;

internal static class JsonSerialization
{
    public static readonly JsonSerializerOptions Options = new JsonSerializerOptions(ElvaVio.Planning.Client.JsonSerialization.CommonOptions)
    {
        Converters =
        {
            new JsonStringEnumConverter(),
            new LockInfoRequestConverter(),
            new LockInfoResponseConverter(),
            new LockDetailsConverter(),
            new DimensionJsonConverter(),
        }
    };
}
