/*
 * A show detail field member, read from the JSON keys instId and descriptor.
 */
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    public class ShowDetailFieldMember
    {
        [JsonPropertyName("instId")]
        public string Id { get; set; }

        [JsonPropertyName("descriptor")]
        public string Descriptor { get; set; }
    }
}
