/*
 * Lists outcomes of checking whether a time element's relativity can be switched.
 */
namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public enum CanSwitchTimeElementRelativityResult
    {
        Unknown,
        Allowed,
        MustPromptForBreakOrKeep,
        CannotReplaceGroupPrimaryMember,
        MustPromptForHierarchyRuleViolation,
        NotFound,
        LocationTypesDontMatch,
        /// <summary>
        /// The last three members alias earlier values, so either name compares equal.
        /// </summary>
        Ok = Allowed,
        OutOfContext = MustPromptForBreakOrKeep,
        PrimaryElementsNotSelected = CannotReplaceGroupPrimaryMember
    }
}
