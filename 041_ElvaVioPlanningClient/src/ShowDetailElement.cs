using System;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    // Contains primary metric and filter elements that describe a system element
    // by id and rollup mode. e.g., dim79 descendants 
    // { id: dim79, rollupMode: Descendants }
    [JsonDerivedType(typeof(ShowDetailTimeElement))]
    public class ShowDetailElement
    {
        [JsonPropertyName("id")]
        [JsonPropertyOrder(1)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string Id { get; set; }

        // this propery is in the JSON; but it is always (for our purposes)
        // single element; so "none" value which is what we hardcode here 

        [JsonPropertyName("rollupMode")]
        [JsonPropertyOrder(2)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string RollupModeValue { get; set; }

        /// <summary>
        /// FromString always sets the rollup mode to None, so the element stands only for itself.
        /// An empty id is rejected with ArgumentNullException, not ArgumentException.
        /// </summary>
        public static ShowDetailElement FromString(string id)
        {
            if (String.IsNullOrEmpty(id)) {
                throw new ArgumentNullException("id");
            }
            return new ShowDetailElement
            {
                Id = id,
                RollupModeValue = RollupMode.None.ToStringValue()
            };
        }

    }
}
