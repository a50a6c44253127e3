namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>The kind of value returned by a coordinate action.</summary>
    public enum CoordinateActionResultType
    {
        /// <summary>The result is a URI.</summary>
        Uri = 0,

        /// <summary>The result is a table.</summary>
        Table = 1,

        /// <summary>The result is a URL; the same as <see cref="Uri"/>.</summary>
        Url = Uri,

        /// <summary>An action on the selected cells whose result is a URI.</summary>
        Selection = Uri,

        /// <summary>An action on one cell whose result is a table.</summary>
        Cell = Table
    }
}
