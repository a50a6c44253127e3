/*
 * Selects, through the workbook client, the region between the first and last locations of a
 * ManageGroupsViewModelItem.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using Location = ElvaVio.OfficeConnect.Locations.Location;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class SelectRegionCommand : BaseCommand
	{
		public SelectRegionCommand(IWorkbookClient workbookClient)
		{
			this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			return parameter is ManageGroupsViewModelItem;
		}


		protected override void ExecuteInternal(object parameter)
		{
			// The command is enabled for any ManageGroupsViewModelItem, but execution does nothing
			// when the item has no first location.
			if (!(parameter is ManageGroupsViewModelItem groupsItem) || groupsItem.FirstLocation == null)
			{
				return;
			}

			this.workbookClient.SelectRegion(groupsItem.FirstLocation.LocationInfo, groupsItem.LastLocation.LocationInfo);
		}


		private readonly IWorkbookClient workbookClient;
	}
}
