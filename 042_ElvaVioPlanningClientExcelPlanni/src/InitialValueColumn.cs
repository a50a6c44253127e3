namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// The column of a sheet that holds the initial values of the rows.
    /// </summary>
    public class InitialValueColumn : NumberColumn
    {
        public override string RootElementName => "initial-value-column";
    }
}
