namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// The column of a sheet that holds the currency of each plan.
    /// </summary>
    public class PlanCurrency : NumberColumn
    {
        public override string RootElementName => "plan-currency";
    }
}
