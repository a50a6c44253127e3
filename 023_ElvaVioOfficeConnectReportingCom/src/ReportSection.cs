namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// The report levels that a setting can apply to, from a single cell up to the whole book.
    /// </summary>
    public enum ReportSection
    {
        Net,
        Cell,
        Row,
        Column,
        Sheet,
        Book,
        UserDefault,
        SetValues,

        /// <summary>
        /// The names the report content tree uses for the cell, row, column and user default
        /// levels; each is the same value as the level above.
        /// </summary>
        ReportCell = Cell,
        ReportRow = Row,
        ReportColumn = Column,
        UserDefaults = UserDefault,

        /// <summary>
        /// The sections of the report content tree that are not report levels.
        /// </summary>
        Labels = SetValues + 1,
        Modules,
        Hierarchies,
        PatternValidation,
        Recurrence,
        Suppress,
        Summary,
        Wizard,
    }
}
