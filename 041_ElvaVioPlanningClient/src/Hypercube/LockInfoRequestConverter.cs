/*
 * Maps a LockInfoRequest to and from its grid. Reading deserializes a HyperCubeGrid with the given
 * options and wraps it in a request. Writing serializes only the grid, with no wrapper object.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

using ElvaVio.Common;

namespace ElvaVio.Planning.Client.Hypercube;

public class LockInfoRequestConverter : System.Text.Json.Serialization.JsonConverter<LockInfoRequest>
{
    public override LockInfoRequest? Read(ref System.Text.Json.Utf8JsonReader reader, System.Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
    {
        ElvaVio.Common.Throw.IfNull(typeToConvert, nameof(typeToConvert));
        ElvaVio.Common.Throw.IfNull(options, nameof(options));

        var grid = System.Text.Json.JsonSerializer.Deserialize<HyperCubeGrid>(ref reader, options);
        // A JSON null grid produces a null request instead of reaching the constructor, which
        // rejects a null grid.
        if (grid is not null)
        {
            return new LockInfoRequest(grid);
        }
        else
        {
            return null;
        }
    }

    public override void Write(System.Text.Json.Utf8JsonWriter writer, LockInfoRequest value, System.Text.Json.JsonSerializerOptions options)
    {
        Common.Throw.IfNull(writer, nameof(writer));
        Common.Throw.IfNull(value, nameof(value));

        // The request's JSON is exactly the grid's JSON, so Read can rebuild the request from it.
        System.Text.Json.JsonSerializer.Serialize(writer, value.Grid, options);
    }
}
