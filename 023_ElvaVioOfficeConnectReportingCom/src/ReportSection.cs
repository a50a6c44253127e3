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
    }
}
