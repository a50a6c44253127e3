using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Filters the detail rows to the given elements of one element type (or of one dimension,
    /// named by its id).
    /// </summary>
    public class ShowDetailModelFilter
    {
        [JsonPropertyName("elementType")]
        [JsonPropertyOrder(1)]
        public string ElementType { get; set; }

        [JsonPropertyName("elements")]
        [JsonPropertyOrder(2)]
        public Collection<ShowDetailElement> Elements { get; set; } = new Collection<ShowDetailElement>();
    }
}
