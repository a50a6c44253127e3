namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using Newtonsoft.Json;

    /// <summary>
    /// A command the sheet carried out: its name and its arguments.
    /// </summary>
    public class Command
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("args")]
        public CommandArguments Arguments { get; set; } = new CommandArguments();
    }
}
