/*
 * Maps each situation in a find-and-replace on report elements to a user notice, using the dialog
 * helpers it inherits from ReportGroupUserClient. Group-membership refusals show an error,
 * not-found and duplicate-type failures show plain messages, and the two prompts return the user's
 * answer to the caller.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    public class ReplaceUserClient : ReportGroupUserClient, IReplaceUserClient
    {
        public void AlertCannotReplaceMemberOfReportGroup()
        {
            // This is the only alert here shown through ShowError; the other two use ShowMessage.
            ShowError(Strings.CannotReplaceElementInGroupMessage);
        }

        public void AlertFindReplaceElementNotFound()
        {
            ShowMessage(ElvaVio.OfficeConnect.Reporting.Common.Strings.FindReplaceElementNotFound);
        }

        public void AlertReplaceFailedMultipleElementsOfSameTypeNotAllowed()
        {
            ShowMessage(ElvaVio.OfficeConnect.Reporting.Common.Strings.ReplaceFailedMultipleElementsOfSameTypeNotAllowed);
        }

        public bool PromptToConfirmRemoveGroupMember()
        {
            return GetOkCancelInput(Strings.RemovePrimaryElementFromGroupPrompt);
        }

        public BreakGroupPromptResponse PromptToReplaceSecondaryElementFromReportGroup()
        {
            return GetBreakGroupPromptResponse(Strings.ReplaceSecondaryElementWithinGroupPrompt);
        }
    }
}
