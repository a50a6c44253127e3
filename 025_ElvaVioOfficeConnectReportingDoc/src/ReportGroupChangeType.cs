/*
 * Kinds of change to a report group. None is 0 and the default.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public enum ReportGroupChangeType
    {
        None,
        Updated,
        Edited,
        Added,
        Removed,
        Modified,
        AddRemoveElements
    }
}
