/*
 * Adds a group-break prompt showing a given message to the dialog contracts.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IReportGroupUserClient : IDialogClient, IDialogClientAsync
    {
        BreakGroupPromptResponse GetBreakGroupPromptResponse(string userMessage);
    }
}
