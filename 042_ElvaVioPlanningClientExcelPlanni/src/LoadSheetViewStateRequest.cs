/*
 * Builds a call that asks for a sheet's view state. It tags the given sheet with the ViewState
 * request type and asks for internal codes in the reply.
 */
namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System.Xml.Serialization;

    /// <summary>
    /// Asks for the view state of a sheet.
    /// </summary>
    [XmlRoot("call")]
    public class LoadSheetViewStateRequest : ExcelPlanningRequest<ExcelPlanningResponse>
    {
        public LoadSheetViewStateRequest(Version version, Sheet sheet)
            : base(version)
        {
            this.Sheet = sheet ?? throw new System.ArgumentNullException(nameof(sheet));
            // The caller's sheet object is changed in place, so any other holder of it sees this
            // request type afterwards.
            this.Sheet.RequestType = RequestType.ViewState;
            this.Format = new Format
            {
                UseInternalCodes = true
            };
        }

        private LoadSheetViewStateRequest()
        {
        }
    }
}
