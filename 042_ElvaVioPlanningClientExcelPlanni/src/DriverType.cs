namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// The kind of value a driver column holds; the codes read and written are those of
    /// <see cref="EnumExtensions"/>.
    /// </summary>
    public enum DriverType
    {
        None = 0,
        Number,
        Text,
        Date,
        PercentageGrowth,
        standard,
        note,
        number = Number,
        text = Text,
        date = Date
    }
}
