/*
 * Holds column metadata deserialized from JSON, where the properties take short JsonProperty names
 * and AbsoluteIndex derives a number from i.
 */
using Newtonsoft.Json;

namespace SheetBeans
{
    public class ColMeta
    {
        public string i;
        public int? s;
        public int a;

        [JsonProperty("sl")]
        public int StratumLevel { get; set; }

        [JsonProperty("av")]
        public int AttributeValue { get; set; }

        [JsonProperty("da")]
        public string DisplayAsType { get; set; }

        /// <summary>
        /// Recomputed on each read from i, with -1 passed to Parse as its fallback value.
        /// </summary>
        public int AbsoluteIndex
        {
            get
            {
                string sIdx = ElvaVio.OfficeConnect.Planning.Sheets.Utilities.RemoveNonNumerics(i);
                return ElvaVio.OfficeConnect.Planning.Sheets.ParsingHelper.Parse<int>(sIdx, -1);
            }
        }
    }
}
