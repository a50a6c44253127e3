namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using Newtonsoft.Json;

    /// <summary>
    /// The JSON a sheet operation returns in the feeder element of its sheet.
    /// </summary>
    public class FeederResponse
    {
        [JsonProperty("results")]
        public Results Results { get; set; } = new Results();
    }
}
