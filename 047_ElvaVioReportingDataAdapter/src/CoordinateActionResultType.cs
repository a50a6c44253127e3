namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>The kind of value returned by a coordinate action.</summary>
    public enum CoordinateActionResultType
    {
        /// <summary>The result is a URI.</summary>
        Uri = 0,

        /// <summary>The result is a table.</summary>
        Table = 1
    }
}
