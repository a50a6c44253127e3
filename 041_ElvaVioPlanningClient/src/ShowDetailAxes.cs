using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    public class ShowDetailAxes
    {
        /// <summary>
        /// Defaults to "columns", so an axis built without a name is sent as the column axis.
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; } = "columns";

        /// <summary>
        /// Gets or sets the detail fields in show detail view. The array order matters.
        /// </summary>
        [JsonPropertyName("fields")]
        public ShowDetailField[] Fields { get; set; }

        /// <summary>
        /// Each array entry maps a key to an int array. The meaning of the keys and numbers is set
        /// by the server.
        /// </summary>
        [JsonPropertyName("headers")]
        public Dictionary<string, int[]>[] Headers { get; set; }
    }
}
