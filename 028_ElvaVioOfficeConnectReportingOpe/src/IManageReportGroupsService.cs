namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.Reporting.DataAdapter;
    using System.Collections.Generic;

    /// <summary>
    /// Interface for Manage Display Group Service.
    /// </summary>
    public interface IManageReportGroupsService
    {
        /// <summary>
        /// Returns whether the active workbook has editable groups.
        /// </summary>
        bool CanEditGroups(IWorkbookClient workbookClient);

        /// <summary>
        /// Delete display groups
        /// </summary>
        bool RemoveGroups(Document document, IEnumerable<ReportGroupInfo> reportGroupInfos);

        /// <summary>
        /// Delete display groups
        /// </summary>
        bool RemoveGroups(Document document, IEnumerable<ReportGroupInfo> reportGroupInfos, IDialogClient dialogClient);

        /// <summary>
        /// Edits the current display group by enabling and disabling.
        /// </summary>
        EditReportGroupResult EnableDisableGroupElements(
            EnableDisableGroupElementsInput enableDisableInput, 
            ReportGroupInfo reportGroupInfo, 
            IEnumerable<ReportElementIdentity> elementsToEnable, 
            IEnumerable<ReportElementIdentity> elementsToDisable);
    }
}
