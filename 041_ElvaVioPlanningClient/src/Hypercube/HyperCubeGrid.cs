using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client.Hypercube;

/// <summary>
/// A grid of a hypercube: the dimension sets of the rows, the columns and the filters, and the row
/// and column coordinates as indexes into those sets.
/// </summary>
public class HyperCubeGrid
{
    [JsonPropertyName("rowDimensionSets")]
    public Collection<DimensionSet> RowDimensionSets { get; }

    [JsonPropertyName("columnDimensionSets")]
    public Collection<DimensionSet> ColumnDimensionSets { get; }

    [JsonPropertyName("filterDimensionSets")]
    public Collection<DimensionSet> FilterDimensionSets { get; }

    [JsonPropertyName("rows")]
    public Collection<LockRequestCoordinate> Rows { get; }

    [JsonPropertyName("columns")]
    public Collection<LockRequestCoordinate> Columns { get; }

    /// <summary>
    /// Gets whether the rows or the columns have no coordinate, so that the grid has no cell.
    /// </summary>
    [JsonIgnore]
    public bool HasEmptyAxis => this.Rows == null || this.Rows.Count == 0 || this.Columns == null || this.Columns.Count == 0;

    [JsonConstructor]
    public HyperCubeGrid(
        Collection<DimensionSet> rowDimensionSets,
        Collection<DimensionSet> columnDimensionSets,
        Collection<DimensionSet> filterDimensionSets,
        Collection<LockRequestCoordinate> rows,
        Collection<LockRequestCoordinate> columns)
    {
        this.RowDimensionSets = rowDimensionSets;
        this.ColumnDimensionSets = columnDimensionSets;
        this.FilterDimensionSets = filterDimensionSets;
        this.Rows = rows;
        this.Columns = columns;
    }
}
