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
        Elimination = 2,

        /// <summary>The element adds up the elements below it.</summary>
        Additive = 3,

        /// <summary>The elements below the element, without the element itself.</summary>
        Down = 4,

        /// <summary>The element and the elements below it.</summary>
        DownAndHere = 5,

        /// <summary>The value is always rolled up.</summary>
        ForceRollup = 6,

        /// <summary>The value is always drilled down.</summary>
        ForceDrillDown = 7,

        /// <summary>The default rollup of the data source.</summary>
        Default = 8,

        /// <summary>Only the change against the previous period.</summary>
        Incremental = 9,

        /// <summary>No special rollup (the name the adapters use for <see cref="None"/>).</summary>
        Normal = None,

        /// <summary>The element is uncategorized (the name the adapters use for <see cref="UnCategorized"/>).</summary>
        Uncategorized = UnCategorized
    }
}
