using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Hypercube;

/// <summary>
/// The locks of a grid: a lock of the whole grid, of columns, of rows and of single cells, with the
/// details of each lock code used.
/// </summary>
public class GridLockInfo
{
    [JsonPropertyName("grid")]
    public HyperCubeGrid Grid { get; }

    [JsonPropertyName("lockCode")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? LockCode { get; set; }

    [JsonPropertyName("lockMappings")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Collection<LockDetails>? LockMappings { get; set; }

    [JsonPropertyName("lockedColumns")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Collection<CoordinateLockInfo>? ColumnLockInfo { get; set; }

    [JsonPropertyName("lockedRows")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Collection<RowLockInfo>? RowLockInfo { get; set; }

    /// <summary>
    /// A grid with no locks.
    /// </summary>
    [JsonConstructor]
    public GridLockInfo(HyperCubeGrid grid)
    {
        this.Grid = grid;
    }
}
