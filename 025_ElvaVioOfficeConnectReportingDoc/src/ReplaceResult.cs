/*
 * Outcome codes for replacing report elements. NoMatchFound is value 0, so an unassigned field of
 * this type reads as no match.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public enum ReplaceResult
    {
        NoMatchFound,
        MultipleElementsOfSameTypeNotAllowed,
        Success,
        Canceled,
        NoReplacementMadeBecauseOfGroup,
        NoReplacementMadeBecauseOfHierarchy,
        None,
        Noop,
        NotFound,
        Removed,
        HierarchyRemoved,
        HierarchiesChanged,
        ReplaceExistingTypeCollisionFailure
    }
}
