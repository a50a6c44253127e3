namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// How a column's values roll up over time; the codes read and written are those of
    /// <see cref="EnumExtensions"/>.
    /// </summary>
    public enum TimeRollupType
    {
        None = 0,
        Sum,
        Average,
        Last,
        First,
        WeightedAverage,
        Nonblank,
        Text,
        Editable
    }
}
