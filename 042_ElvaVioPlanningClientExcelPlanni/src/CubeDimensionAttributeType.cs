namespace ElvaVio.Planning.Client.ExcelPlanning
{
    /// <summary>
    /// The attribute type of a cube dimension, by its attribute type id.
    /// </summary>
    public enum CubeDimensionAttributeType
    {
        None = 0
    }
}
