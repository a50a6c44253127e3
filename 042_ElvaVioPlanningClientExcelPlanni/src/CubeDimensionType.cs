namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// The built-in dimensions of a cube sheet, by their (negative) dimension id.
    /// </summary>
    public enum CubeDimensionType
    {
        Dates = -3
    }
}
