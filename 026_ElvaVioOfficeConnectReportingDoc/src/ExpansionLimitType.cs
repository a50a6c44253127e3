/*
 * Names which expansion limit was exceeded; UserDefined shares ExpansionDescendants' value.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public enum ExpansionLimitType
    {
        None,
        Report,
        ExpansionDescendants,
        UserDefined = ExpansionDescendants
    }
}
