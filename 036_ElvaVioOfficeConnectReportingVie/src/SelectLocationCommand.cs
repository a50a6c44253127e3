/*
 * Moves the workbook selection to a Location passed as the command parameter. The command is
 * enabled only when the parameter is a Location, and any other value makes execution a no-op.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using Location = ElvaVio.OfficeConnect.Locations.Location;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class SelectLocationCommand : BaseCommand
	{
		public SelectLocationCommand(IWorkbookClient workbookClient)
		{
			this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			var location = parameter as Location;

			return location != null;
		}


		protected override void ExecuteInternal(object parameter)
		{
			var location = parameter as Location;

			if (location != null)
			{
				// Only the location's LocationInfo is handed to the workbook client.
				this.workbookClient.SelectLocation(location.LocationInfo);
			}
		}

	    private readonly IWorkbookClient workbookClient;
	}
}
