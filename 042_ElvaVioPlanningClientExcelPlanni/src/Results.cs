namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;

    /// <summary>
    /// What a sheet operation changed: the commands carried out and the cells they set.
    /// </summary>
    public class Results
    {
        [JsonProperty("command")]
        public Collection<Command> Commands { get; set; } = new Collection<Command>();

        [JsonProperty("cells")]
        public Collection<Cell> Cells { get; set; } = new Collection<Cell>();
    }
}
