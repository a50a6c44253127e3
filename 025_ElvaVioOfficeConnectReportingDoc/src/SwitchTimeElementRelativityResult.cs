/*
 * Outcome codes for switching a time element's relativity. Unknown is 0, and Canceled and Cancel
 * are separate values.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public enum SwitchTimeElementRelativityResult
    {
        Unknown,
        Failed,
        NotFound,
        Canceled,
        NoReplacementMadeBecauseOfGroup,
        Success,
        None,
        Cancel,
        Unchanged,
        ErrorNotFound,
        PartNotFound,
        InformationNeeded,
        CannotReplaceGroupPrimaryMember,
        BreakSpreadLocationNotAllowed,
        ActionFailed,
    }
}
