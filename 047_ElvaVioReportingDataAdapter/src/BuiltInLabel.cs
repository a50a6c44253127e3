namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// The label identifiers every report element understands.
    /// </summary>
    public static class BuiltInLabel
    {
        /// <summary>The element name.</summary>
        public const int Name = 1;

        /// <summary>The element description.</summary>
        public const int Description = 2;

        /// <summary>The element code.</summary>
        public const int Code = 3;

        /// <summary>The start date of a calendar element.</summary>
        public const int StartDate = 4;

        /// <summary>The end date of a calendar element.</summary>
        public const int EndDate = 5;
    }
}
