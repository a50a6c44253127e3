/*
 * Lock info for a row: the row's coordinate and lock code come from the base class, and lock info
 * for each locked cell is added here.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Hypercube;

public class RowLockInfo : CoordinateLockInfo
{
    /// <summary>
    /// The lockedCells property is left out of the JSON when the collection is null.
    /// </summary>
    [JsonPropertyName("lockedCells")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Collection<CoordinateLockInfo> CellsLockInfo { get; }

    public RowLockInfo(IndexedCoordinate coordinate, string? lockCode, Collection<CoordinateLockInfo> cellsLockInfo)
        : base(coordinate, lockCode)
    {
        this.CellsLockInfo = cellsLockInfo;
    }
}
