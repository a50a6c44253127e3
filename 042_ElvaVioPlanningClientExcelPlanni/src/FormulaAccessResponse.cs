using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    public sealed class FormulaAccessResponse : GridOperationResponse<string>
    {
        public FormulaAccessResponse(string xml)
        {
            // GetFeederJsonFromResponse extracts the JSON carried inside the XML answer;
            // PopulateObject then fills Results and WriteRestrictedRows by their JSON names, so
            // each stays null when the server omits its key.
            JsonConvert.PopulateObject(GetFeederJsonFromResponse(xml), this);
        }

        /// <summary>
        /// The list of additional rows that must be sent in the initial grid save
        /// Needed to check DAC/CAC restrictions on new rows
        /// </summary>
        [JsonProperty(PropertyName = "results")]
        public override IEnumerable<string> Results { get; protected set; }

        /// <summary>
        /// The list of rows that were rejected by DAC
        /// </summary>
        [JsonProperty(PropertyName = "dacCheckFailed")]
        public ReadOnlyCollection<string> WriteRestrictedRows { get; private set; }

    }

}
