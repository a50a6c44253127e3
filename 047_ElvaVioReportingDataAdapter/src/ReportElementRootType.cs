namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// The usual kinds of element trees, with the provider sort order
    /// (<see cref="ReportElementProvider.SortOrder"/>) that places their trees.
    /// </summary>
    public enum ReportElementRootType
    {
        /// <summary>The account tree.</summary>
        Account = 1000,

        /// <summary>The dimension trees.</summary>
        Dimension = 2000,

        /// <summary>The calendar tree.</summary>
        Calendar = 3000,

        /// <summary>The context tree.</summary>
        Context = 4000,

        /// <summary>The scenario tree.</summary>
        Scenario = 5000
    }
}
