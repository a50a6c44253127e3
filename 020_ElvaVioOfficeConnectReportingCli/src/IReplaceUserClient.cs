/*
 * Adds replace-specific alerts and confirmation prompts to the dialog contracts, including a group
 * prompt returning a BreakGroupPromptResponse rather than a boolean.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IReplaceUserClient : IDialogClient, IDialogClientAsync
    {
        void AlertFindReplaceElementNotFound();
        void AlertReplaceFailedMultipleElementsOfSameTypeNotAllowed();
        void AlertCannotReplaceMemberOfReportGroup();
        bool PromptToConfirmRemoveGroupMember();
        BreakGroupPromptResponse PromptToReplaceSecondaryElementFromReportGroup();
    }
}
