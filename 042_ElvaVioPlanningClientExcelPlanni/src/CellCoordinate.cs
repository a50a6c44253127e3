namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using Newtonsoft.Json;

    /// <summary>
    /// Where a grid cell is: the id of its row and of its column, and, for a dimension or driver
    /// column, the id of the dimension or driver.
    /// </summary>
    public class CellCoordinate
    {
        public CellCoordinate()
        {
        }

        public CellCoordinate(string row, string column)
        {
            this.Row = row;
            this.Column = column;
        }

        [JsonProperty("row")]
        public string Row { get; set; }

        [JsonProperty("column")]
        public string Column { get; set; }

        [JsonProperty("columnId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ColumnId { get; set; }
    }
}
