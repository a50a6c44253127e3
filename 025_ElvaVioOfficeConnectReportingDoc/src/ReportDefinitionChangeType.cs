/*
 * Kinds of change to a report definition. Unspecified is 0 and the default, and Added and Add are
 * distinct values, not aliases.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public enum ReportDefinitionChangeType
    {
        Unspecified,
        Added,
        Removed,
        Updated,
        Add,
        Any,
        Apply,
        CreateUpdatePart,
        CriteriaDefinition,
        Delete,
        Edited,
        Full,
        Insert,
        LocationAdded,
        LocationMoved,
        NewSheetAdded,
        PartsRemoved
    }
}
