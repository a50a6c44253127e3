namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// What a sheet request asks for; the codes sent are given by
    /// <see cref="RequestTypeExtensionMethods.ToXmlString(RequestType)"/>.
    /// </summary>
    public enum RequestType
    {
        Default = 0,
        SheetGridStructure,
        SheetGridData,
        ViewState,
        SheetApi,
        GetSheetStructure = SheetGridStructure,
        GetSheetData = SheetGridData,
        GetSheetViewState = ViewState,
        SetSheetData = SheetApi
    }
}
