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
        AmountContext = 2,

        /// <summary>A regular type with no special handling.</summary>
        Regular = 3,

        /// <summary>A time type.</summary>
        Time = 4,

        /// <summary>A context type.</summary>
        Context = 5,

        /// <summary>An account type.</summary>
        Account = 6,

        /// <summary>A date type.</summary>
        Date = 7,

        /// <summary>A calendar type (the name some callers use for <see cref="Calendar"/>).</summary>
        CalendarDateTime = Calendar,

        /// <summary>A day slice type.</summary>
        DaySlice = 9,

        /// <summary>A year type.</summary>
        Year = 10,

        /// <summary>A year and month type.</summary>
        YearMonth = 11,

        /// <summary>A calendar type (the name some callers use for <see cref="Calendar"/>).</summary>
        Period = Calendar,

        /// <summary>A fiscal period type.</summary>
        FiscalPeriod = 13,

        /// <summary>A time period type.</summary>
        TimePeriod = 14,

        /// <summary>A time unit type.</summary>
        TimeUnit = 15,

        /// <summary>A data source type.</summary>
        Datasource = 16,

        /// <summary>An expression type.</summary>
        Expression = 17,

        /// <summary>A type whose elements take input.</summary>
        InputLeaf = 18,

        /// <summary>A group of labels.</summary>
        LabelGroup = 19,

        /// <summary>A resource type.</summary>
        Resource = 20,

        /// <summary>A type with special handling.</summary>
        Special = 21,

        /// <summary>A regular type (the name some callers use for <see cref="Regular"/>).</summary>
        Normal = Regular
    }
}
