namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;

    /// <summary>
    /// The JSON a sheet operation sends in the requestJSON element: the action, its arguments and
    /// the cells it applies to.
    /// </summary>
    public class RequestJson
    {
        [JsonConstructor]
        public RequestJson(string action, bool validateOnly)
        {
            this.Action = action;
            this.ValidateOnly = validateOnly;
        }

        [JsonProperty("action")]
        public string Action { get; private set; }

        /// <summary>
        /// Gets whether the server only checks the operation without applying it.
        /// </summary>
        [JsonProperty("validateOnly")]
        public bool ValidateOnly { get; private set; }

        [JsonProperty("args")]
        public CommandArguments Arguments { get; private set; } = new CommandArguments();

        [JsonProperty("cells")]
        public Collection<Cell> Cells { get; private set; } = new Collection<Cell>();

        /// <summary>
        /// Adds a cell with the given row and column and no value.
        /// </summary>
        public void AddCell(string row, string column)
        {
            this.Cells.Add(new Cell(row, column));
        }
    }
}
