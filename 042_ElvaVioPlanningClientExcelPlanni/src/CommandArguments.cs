namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using Newtonsoft.Json;

    /// <summary>
    /// The arguments of a sheet command, such as the row an added split got.
    /// </summary>
    public class CommandArguments
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty("code", NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }

        [JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
        public string Label { get; set; }

        [JsonProperty("parentRowId", NullValueHandling = NullValueHandling.Ignore)]
        public string ParentRowId { get; set; }

        [JsonProperty("aid", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int ParentAccountId { get; set; }
    }
}
