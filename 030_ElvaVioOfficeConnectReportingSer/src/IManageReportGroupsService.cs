using System.Collections.Generic;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Interface for the report groups management service.
	/// </summary>
	public interface IManageReportGroupsService
	{
		/// <summary>
		/// Returns true if the report allows for group editing. Group editing is only allowed if the 
		/// report does not and cannot contain stacked positions or stacked divisions.
		/// </summary>
		/// <returns>True if group editing support.</returns>
		bool CanEditGroups(IWorkbookClient workbookClient);

		/// <summary>
		/// Removes the report groups from any applicable parts in the collection supplied.
		/// </summary>
		/// <param name="document">The document model including the workbook information.</param>
		/// <param name="reportGroupInfos">Collection containing the report groups to remove.</param>
		/// <returns>Whether the removal was successful.</returns>
		bool RemoveGroups(Document document, IEnumerable<ReportGroupInfo> reportGroupInfos);

		/// <summary>
		/// Removes the report groups from any applicable parts in the collection supplied.
		/// </summary>
		/// <param name="document">The document model including the workbook information.</param>
		/// <param name="reportGroupInfos">Collection containing the report groups to remove.</param>
		/// <param name="dialogClient">Dialog client display dialogs.</param>
		/// <returns>Whether the removal was successful.</returns>
		bool RemoveGroups(Document document, IEnumerable<ReportGroupInfo> reportGroupInfos, IDialogClient dialogClient);

		/// <summary>
		/// Enables and/or disables elements for the specified report group.
		/// </summary>
		/// <param name="enableDisableInput">Input for enable disable logic.  This describes in a high level the elements to enable/disable.</param>
		/// <param name="reportGroupInfo">The report group to manage.</param>
		/// <param name="elementsToEnable">The explicit elements that should be enabled.</param>
		/// <param name="elementsToDisable">The explicit elements that should be disabled.</param>
		/// <returns>Locations for report groups that were simplified due to the enabling/disabling of the elements.</returns>
		EditReportGroupResult EnableDisableGroupElements(EnableDisableGroupElementsInput enableDisableInput, ReportGroupInfo reportGroupInfo, IEnumerable<ReportElementIdentity> elementsToEnable, IEnumerable<ReportElementIdentity> elementsToDisable);
	}	
}
