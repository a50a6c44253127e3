using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The most rows an axis returns.
    /// </summary>
    public class ShowDetailLimit
    {
        [JsonPropertyName("rowLimit")]
        public int RowLimit { get; set; }
    }
}
