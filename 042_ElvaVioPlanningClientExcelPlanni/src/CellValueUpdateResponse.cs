namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents the response of a cell value update.
    /// </summary>
    /// <seealso cref="GridOperationResponse{ElvaVio.Planning.Client.ExcelPlanning.Cell}" />
    public sealed class CellValueUpdateResponse : GridOperationResponse<Cell>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CellValueUpdateResponse"/> class.
        /// </summary>
        /// <param name="xml">The xml message.</param>
        public CellValueUpdateResponse(string xml)
        {
            // The response XML carries JSON, which is pulled out and then mapped onto this
            // instance by the JsonProperty names. A list the JSON does not send stays null.
            string validationInformation = GetFeederJsonFromResponse(xml);

            // PopulateObject can set the private and protected setters because of the JsonProperty
            // attributes.
            JsonConvert.PopulateObject(validationInformation, this);
        }

        /// <summary>
        /// The collection of resulting cells.
        /// </summary>
        [JsonProperty("results")]
        public override IEnumerable<Cell> Results
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets a collection of rows that failed the access check.
        /// </summary>
        [JsonProperty("dacCheckFailed")]
        public ReadOnlyCollection<string> DacCheckFailedRows { get; private set; }

        /// <summary>
        /// Gets a collection of column ids required for the response action to succeed.
        /// </summary>
        [JsonProperty("RequiredColumnIds")]
        public ReadOnlyCollection<string> RequiredColumnIds { get; private set; }

        /// <summary>
        /// Gets a collection of row ids that failed to pass column requirements.
        /// </summary>
        [JsonProperty("requiredColumnsBlankCheckFailedRowIds")]
        public ReadOnlyCollection<string> RequiredColumnsBlankCheckFailedRowIds { get; private set; }

        /// <summary>
        /// Gets a collection of column ids that failed to pass cell row requirements.
        /// </summary>
        [JsonProperty("requiredColumnsBlankCheckFailedColumnIds")]
        public ReadOnlyCollection<string> RequiredColumnsBlankCheckFailedColumnIds { get; private set; }

        /// <summary>
        /// Gets the message the service returned with the update, if any.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; private set; }

        /// <summary>
        /// Gets the rows whose column locks changed because of the update.
        /// </summary>
        [JsonProperty("dacLockInfo")]
        public ReadOnlyCollection<DacLockInfo> DacLockInfo { get; private set; }
    }
}
