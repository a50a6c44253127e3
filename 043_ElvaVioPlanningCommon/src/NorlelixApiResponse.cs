using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Represents a collection response from a Norlelix REST API call.
    /// </summary>
    /// <typeparam name="TResponse">Type of object in the collection</typeparam>
    public class NorlelixApiResponse<TResponse> where TResponse : class
    {
        /// <summary>
        /// Usually the total count of records, but sometime only a size of a collection.
        /// </summary>
        [JsonPropertyName("total")]
        public int Total { get; set; }

        /// <summary>
        /// Any error that happened. Usually an HTML snippet.
        /// </summary>
        [JsonPropertyName("error")]
        public string Error { get; set; }

        /// <summary>
        /// The collection of response objects.
        /// </summary>
        [JsonPropertyName("data")]
        public Collection<TResponse> Data { get; set; } = new Collection<TResponse>();
    }
}
