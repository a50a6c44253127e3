/*
 * Request for lock information on a hypercube grid. Its converter serializes only the grid, using
 * the lock-specific serializer options.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

using ElvaVio.Common;
using ElvaVio.Planning.Client.Hypercube.Lock;

namespace ElvaVio.Planning.Client.Hypercube;

[JsonConverter(typeof(LockInfoRequestConverter))]
public class LockInfoRequest : JsonRequest<LockInfoResponse>
{
    [JsonIgnore]
    public override System.Text.Json.JsonSerializerOptions JsonSerializerOptions => Lock.JsonSerialization.Options;

    public HyperCubeGrid Grid { get; }

    public LockInfoRequest(HyperCubeGrid grid)
    {
        this.Grid = ElvaVio.Common.Throw.IfNull(grid, nameof(grid));
    }
}
