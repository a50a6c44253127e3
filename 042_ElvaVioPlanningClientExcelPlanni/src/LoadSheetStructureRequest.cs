namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System.Xml.Serialization;

    /// <summary>
    /// Asks for the structure of a sheet: its columns, grid layout and view state.
    /// </summary>
    [XmlRoot("call")]
    public class LoadSheetStructureRequest : ExcelPlanningRequest<ExcelPlanningResponse>
    {
        public LoadSheetStructureRequest(Version version, Sheet sheet)
            : base(version)
        {
            this.Sheet = sheet ?? throw new System.ArgumentNullException(nameof(sheet));
            this.Sheet.RequestType = RequestType.SheetGridStructure;
            this.Format = new Format
            {
                UseInternalCodes = true
            };
        }

        private LoadSheetStructureRequest()
        {
        }
    }
}
