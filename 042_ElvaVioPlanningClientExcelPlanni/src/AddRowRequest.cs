namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System.Xml.Serialization;

    /// <summary>
    /// This class encapsulates the request sent to the excel planning controller fo adding or splitting a row.
    /// </summary>
    [XmlRoot(ElementName = "call")]
    public class AddRowRequest : ExcelPlanningRequest<ExcelPlanningResponse>
    {
        /// <summary>
        /// Every add/split call uses the "addSplit" action with internal codes, so both public
        /// constructors chain here.
        /// </summary>
        private AddRowRequest(string versionId) : base(versionId)
        {
            this.RequestJson = new RequestJson("addSplit", false);
            this.Format = new Format()
            {
                UseInternalCodes = true
            };
        }

        /// <summary>
        /// The parameterless constructor is for XmlSerializer only. It leaves RequestJson, Format
        /// and Sheet unset.
        /// </summary>
        private AddRowRequest()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AddRowRequest"/> class.
        /// </summary>
        /// <param name="sheetId">The sheet's id to which the request is directed.</param>
        /// <param name="versionId">Id of the version in which a row needs to be added.</param>
        /// <param name="serial">The serial number of the row.</param>
        /// <param name="accountId">The account id whose split row needs to be computed.</param>
        /// <param name="viewMode">The view mode for the splits.</param>
        public AddRowRequest(int sheetId, string versionId, int serial, int accountId, ViewByMode viewMode) : this(versionId)
        {
            // This overload sends AccountId to pick which account's split row is computed. The
            // other overload leaves it at its default.
            this.Sheet = new Sheet(sheetId, viewMode)
            {
                UseWebSheetApi = true,
                RequestType = RequestType.SheetApi,
                Serial = serial,
                AccountId = accountId
            };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddRowRequest"/> class.
        /// </summary>
        /// <param name="sheetId">The sheet's id to which the request is directed.</param>
        /// <param name="versionId">Id of the version in which a row needs to be added.</param>
        /// <param name="serial">The serial number of the row.</param>
        /// <param name="viewMode">The view mode for the splits.</param>
        public AddRowRequest(int sheetId, string versionId, int serial, ViewByMode viewMode) : this(versionId)
        {
            this.Sheet = new Sheet(sheetId, viewMode)
            {
                UseWebSheetApi = true,
                RequestType = RequestType.SheetApi,
                Serial = serial
            };
        }
    }
}
