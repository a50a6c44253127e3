/*
 * The outcome chosen for a report part: leave it, collapse it or expand it.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    internal enum UpdatePartExpansionAction
    {
        None,
        Collapse,
        Expand
    }
}
