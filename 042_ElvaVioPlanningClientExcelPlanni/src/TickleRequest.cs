using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// Defines a Tickle request
    /// </summary>
    [XmlRoot("call")]
    public class TickleRequest : ExcelPlanningRequest<TickleResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TickleRequest"/> class.
        /// </summary>
        /// <param name="sheetId">The ID of the sheet.</param>
        /// <param name="versionId">Version ID</param>
        /// <param name="levelId">Level ID</param>
        /// <param name="serial">Serial Number</param>
        public TickleRequest(int sheetId, string versionId, int levelId, int serial)
            : base(versionId, levelId)
        {
            this.Sheet = new Sheet(sheetId)
            {
                TickleOnly = true,
                UseWebSheetApi = true,
                RequestType = RequestType.SheetApi,
                Serial = serial
            };

            this.Format = new Format
            {
                UseInternalCodes = true
            };
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="TickleRequest" /> class from being created.
        /// Only for serialization.
        /// </summary>
        private TickleRequest()
        {
        }

        /// <summary>
        /// Validates the current object
        /// </summary>
        public override void Validate()
        {
            // Runs the base checks first, so base validation errors are reported before tickle
            // ones.
            base.Validate();

            if (!this.Sheet.TickleOnly)
            {
                throw new ValidationException("The sheet must be set to tickle only");
            }

            if (!this.Sheet.UseWebSheetApi)
            {
                throw new ValidationException("The sheet must be set use the web sheet API");
            }

            if (this.Sheet.RequestType != RequestType.SheetApi)
            {
                throw new ValidationException("The sheet must be 'A' request type");
            }
        }
    }
}
