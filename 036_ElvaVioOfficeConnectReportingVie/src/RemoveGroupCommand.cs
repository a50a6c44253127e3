/*
 * Removes the selected report groups through the manage-groups view model, but only while the
 * workbook structure is not protected.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class RemoveGroupCommand : BaseCommand
	{
		private readonly ManageGroupsViewModel viewModel;

		private readonly IWorkbookClient workbookClient;

		public RemoveGroupCommand(IWorkbookClient workbookClient, ManageGroupsViewModel viewModel)
		{
			this.workbookClient = workbookClient ?? throw new ArgumentNullException("workbookClient");
			this.viewModel = viewModel ?? throw new ArgumentNullException("viewModel");
		}

		/// <summary>
		/// Needs a non-empty sequence of ManageGroupsViewModelItem and an unprotected workbook
		/// structure.
		/// </summary>
		protected override bool CanExecuteInternal(object parameter)
		{
			if (!(parameter is IEnumerable<ManageGroupsViewModelItem> items))
			{
				return false;
			}
			if (items.IsNullOrEmpty())
			{
				return false;
			}
			if (workbookClient.IsStructureProtected)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The same checks are repeated here, since Execute can be invoked without a preceding
		/// CanExecute.
		/// </summary>
		protected override void ExecuteInternal(object parameter)
		{
			if (!(parameter is IEnumerable<ManageGroupsViewModelItem> items))
			{
				return;
			}
			if (items.IsNullOrEmpty())
			{
				return;
			}
			if (workbookClient.IsStructureProtected)
			{
				return;
			}
			// The view model narrows the selection to removable items; when none remain, nothing
			// is removed.
			IEnumerable<ManageGroupsViewModelItem> removableItems = viewModel.GetRemovableItems(items);
			if (!removableItems.IsNullOrEmpty())
			{
				viewModel.RemoveItems(removableItems);
			}
		}
	}
}
