/*
 * Opens a modeless group management dialog for a workbook client.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IManageGroupsClient : IModelessDialogClient
    {
        void ShowDialog(IWorkbookClient workbookClient);
    }
}
