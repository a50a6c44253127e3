/*
 * Builds a call that asks for a sheet's grid data. It tags the given sheet with the SheetGridData
 * request type and asks for internal codes in the reply.
 */
namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System.Xml.Serialization;

    /// <summary>
    /// Asks for the data of a sheet's grid.
    /// </summary>
    [XmlRoot("call")]
    public class LoadSheetDataRequest : ExcelPlanningRequest<ExcelPlanningResponse>
    {
        public LoadSheetDataRequest(Version version, Sheet sheet)
            : base(version)
        {
            this.Sheet = sheet ?? throw new System.ArgumentNullException(nameof(sheet));
            // The caller's sheet object is changed in place, so any other holder of it sees this
            // request type afterwards.
            this.Sheet.RequestType = RequestType.SheetGridData;
            this.Format = new Format
            {
                UseInternalCodes = true
            };
        }

        private LoadSheetDataRequest()
        {
        }
    }
}
