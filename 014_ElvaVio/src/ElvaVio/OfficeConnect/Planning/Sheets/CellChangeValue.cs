/*
 * Holds one driver or dimension value change as original, original ID and new strings, all written
 * to JSON; the shown constructors never assign Original.
 */
using Newtonsoft.Json;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    public class CellChangeValue
    {
        [JsonProperty]
        public string Original { get; private set; }

        [JsonProperty]
        public string OriginalId { get; private set; }

        [JsonProperty]
        public string New { get; private set; }

        /// <summary>
        /// An edit with only a new value gets an empty original ID.
        /// </summary>
        public CellChangeValue(string newValue)
            :this(string.Empty, newValue)
        {
        }

        public CellChangeValue(string originalId, string newValue)
        {
            OriginalId = originalId;
            New = newValue;
        }

        private CellChangeValue()
        {
        }
    }
}
