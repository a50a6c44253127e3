// disable warning 1591 = Missing XML comment for publicly visible type or member
#pragma warning disable 1591

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The scope levels a report setting can apply to.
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
    }
}
