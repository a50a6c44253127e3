namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// How a number column's values are displayed.
    /// </summary>
    public enum DisplayType
    {
        None = 0,
        Number,
        Currency,
        Percentage,
        percent = Percentage
    }
}
