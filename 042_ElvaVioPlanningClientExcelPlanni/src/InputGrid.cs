namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// The input column of a sheet's grid.
    /// </summary>
    public class InputGrid : NumberColumn
    {
        public override string RootElementName => "input-grid";
    }
}
