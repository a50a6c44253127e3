namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>Element types with a well-known meaning.</summary>
    public enum KnownElementType
    {
        /// <summary>The type is not known.</summary>
        Unknown = -1,

        /// <summary>No special meaning.</summary>
        None = 0,

        /// <summary>A calendar type.</summary>
        Calendar = 1,

        /// <summary>An amount context type.</summary>
        AmountContext = 2
    }
}
