using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Gets the show detail view structure of the sytem detail view.
    /// </summary>
    /// <remarks>
    /// This is the class to hold the JSON structure of the report datasource for API 
    /// eventually to be serialized to an appropriate POST representation body
    /// </remarks>
    public class ShowDetailDataSource
    {

        /// <summary>
        /// Gets or sets the instance id.
        /// </summary>
        [JsonPropertyName("modelId")]
        [JsonPropertyOrder(1)]
        public string InstanceId { get; set; }

        [JsonPropertyName("modelEffectiveDate")]
        [JsonPropertyOrder(2)]
        public string ModelEffectiveDate { get; set; }

        [JsonPropertyName("modelVersionId")]
        [JsonPropertyOrder(3)]
        public string ModelVersionId { get; set; }

        /// <summary>
        /// The getter builds a new dictionary on every call and there is no setter. That makes this
        /// flag always present when serializing, and it cannot be switched off through the
        /// property.
        /// </summary>
        [JsonPropertyName("modelConfigs")]
        [JsonPropertyOrder(4)]
        public Dictionary<string, bool> ModelConfigs
        {
            get
            {
                // WHY: Currencies dimension is added to data view back-end without config
                // disabling it causes data conversion issue, e.g., in a monthly report with quarterly row dimension
                // all data will be converted to quarterly and then row rolled up to monthly unnecessarily.
                return new Dictionary<string, bool>
                {
                    { "DISABLE_BUILDING_CURRENCIES", true }
                };
            }
        }

        /// <summary>
        /// Gets or sets the fields used in the data source.
        /// </summary>
        [JsonPropertyName("modelFilters")]
        [JsonPropertyOrder(5)]
        public Collection<ShowDetailModelFilter> ModelFilters { get; set; } = new Collection<ShowDetailModelFilter>();
    }
}
