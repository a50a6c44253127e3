namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>The rollup behaviour of a report element.</summary>
    public enum ReportElementRollupMode
    {
        /// <summary>No special rollup.</summary>
        None = 0,

        /// <summary>The element is uncategorized.</summary>
        UnCategorized = 1,

        /// <summary>The element is an elimination.</summary>
        Elimination = 2
    }
}
