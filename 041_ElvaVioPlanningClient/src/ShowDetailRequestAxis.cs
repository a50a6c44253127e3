using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// An axis of the detail query: the fields it lists and the row limit.
    /// </summary>
    public class ShowDetailRequestAxis
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = "columns";

        [JsonPropertyName("fields")]
        public Collection<ShowDetailField> Fields { get; } = new Collection<ShowDetailField>();

        [JsonPropertyName("limit")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ShowDetailLimit Limit { get; set; }
    }
}
