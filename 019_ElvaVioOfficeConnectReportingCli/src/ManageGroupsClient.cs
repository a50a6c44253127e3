/*
 * Shows the manage groups task pane for a workbook and creates the pane on first use. Each call
 * reloads the view model's items. The pane is shown only when report groups exist; otherwise an
 * error is shown through the workbook's dialog client.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto {
	public class ManageGroupsClient : TaskPaneDialogClient<IManageGroupsViewModel>, IManageGroupsClient, IModelessDialogClient {

		public ManageGroupsClient(ITaskPaneContainerClient<IManageGroupsViewModel> manageGroupsTaskPaneContainerClient)
			: base(manageGroupsTaskPaneContainerClient) {
		}

		public void ShowDialog(IWorkbookClient workbookClient) {
			if (workbookClient == null) {
				throw new ArgumentNullException("workbookClient");
			}

			// The pane is added only when missing, so repeated calls reuse the existing pane and
			// its view model.
			if (!TaskPaneContainerClient.Exists(workbookClient.Identity)) {
				TaskPaneContainerClient.AddTaskPane(workbookClient.Identity);
			}

			var viewModel = TaskPaneContainerClient.GetViewModel(workbookClient.Identity);
			// Items are reloaded on every call, so the group check below reflects the workbook's
			// current state.
			viewModel.LoadItems();

			if (viewModel.HasReportGroups) {
				TaskPaneContainerClient.Show(workbookClient.Identity);
			} else {
				workbookClient.DialogClient.ShowError(Strings.ManageGroupsNoGroupsErrorMessage);
			}
		}
	}
}
