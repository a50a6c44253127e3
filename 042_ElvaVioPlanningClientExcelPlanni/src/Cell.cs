namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using Newtonsoft.Json;

    /// <summary>
    /// A grid cell sent to or returned by a sheet operation: its coordinate and its value.
    /// </summary>
    public class Cell
    {
        public Cell()
        {
        }

        /// <summary>
        /// A blank cell.
        /// </summary>
        public Cell(string row, string column)
        {
            this.Coordinate = new CellCoordinate(row, column);
            this.Value = new CellValue();
        }

        public Cell(string row, string column, double value)
        {
            this.Coordinate = new CellCoordinate(row, column);
            this.Value = new CellValue(value);
        }

        public Cell(string row, string column, string value)
        {
            this.Coordinate = new CellCoordinate(row, column);
            this.Value = new CellValue(value);
        }

        /// <summary>
        /// A cell whose text is a formula when <paramref name="isFormula"/> is true.
        /// </summary>
        public Cell(string row, string column, string value, bool isFormula)
        {
            this.Coordinate = new CellCoordinate(row, column);
            this.Value = isFormula ? new CellValue { FormulaValue = value } : new CellValue(value);
        }

        [JsonProperty("coordinate")]
        public CellCoordinate Coordinate { get; set; }

        [JsonProperty("value")]
        public CellValue Value { get; set; }

        /// <summary>
        /// Gets or sets the id of the element a dimension cell shows.
        /// </summary>
        [JsonProperty("valueId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ValueId { get; set; }
    }
}
