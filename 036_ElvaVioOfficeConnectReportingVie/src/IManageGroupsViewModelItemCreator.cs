/*
 * Builds one manage-groups item from a report group's info and the name and index of its sheet.
 */
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public interface IManageGroupsViewModelItemCreator
    {
        ManageGroupsViewModelItem Create(ReportGroupInfo reportGroupInfo, string sheetName, int sheetIndex);
    }
}
