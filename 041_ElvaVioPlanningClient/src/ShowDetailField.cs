/*
 * One JSON field entry of a show detail view: field name, optional members handled by
 * ShowDetailFieldMemberConverter, sort and display-name flag.
 */
using System.Text.Json.Serialization;

namespace ElvaVio.Planning.Client
{
    public class ShowDetailField
    {
        [JsonPropertyName("field")]
        public string Field { get; set; }

        /// <summary>
        /// WhenWritingDefault drops null Members, Sort and UseDisplayName; UseDisplayName false is
        /// still written.
        /// </summary>
        [JsonPropertyName("members")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        [JsonConverter(typeof(ShowDetailFieldMemberConverter))]
        public ShowDetailFieldMember[] Members { get; set; }

        [JsonPropertyName("sort")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]

        public string Sort { get; set; }

        [JsonPropertyName("useDisplayName")]
       
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool? UseDisplayName { get; set; }
    }
}
