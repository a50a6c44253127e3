namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Represents the report axis indices.
    /// </summary>
    internal static class ReportAxes
    {
        /// <summary>
        /// The row axis index.
        /// </summary>
        public const int RowAxisIndex = 0;

        /// <summary>
        /// The column axis index.
        /// </summary>
        public const int ColumnAxisIndex = 1;
    }
}
