/*
 * Finds the next location of the selected report elements, in the sheet or the whole workbook, and
 * selects it. If there is none, the user is told instead. The parameter is the same two-element
 * array as for find all: a find-in-book flag followed by tree items.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Operations;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class FindNextCommand : BaseCommand
	{
		private readonly IFindReplaceService findReplaceService;

		private readonly IWorkbookClient workbookClient;

		private readonly IDialogClient dialogClient;

		public FindNextCommand(IFindReplaceService findReplaceService, IWorkbookClient workbookClient, IDialogClient dialogClient)
		{
			this.findReplaceService = findReplaceService ?? throw new ArgumentNullException("findReplaceService");
			this.workbookClient = workbookClient ?? throw new ArgumentNullException("workbookClient");
			this.dialogClient = dialogClient ?? throw new ArgumentNullException("dialogClient");
		}

		/// <summary>
		/// A non-null parameter must be that two-element array. Enabling also needs every item to
		/// wrap a ReportElementIdentity.
		/// </summary>
		protected override bool CanExecuteInternal(object parameter)
		{
			if (parameter == null)
			{
				return false;
			}
			(bool _, IEnumerable<ITreeItem> items) tuple = FindReplaceCommandUtilitites.CastFindParameter(parameter);
			return FindReplaceCommandUtilitites.DoAllHaveElementIdentity(tuple.items);
		}

		protected override void ExecuteInternal(object parameter)
		{
			if (parameter == null)
			{
				return;
			}
			(bool findInBook, IEnumerable<ITreeItem> items) tuple = FindReplaceCommandUtilitites.CastFindParameter(parameter);
			bool findInBook = tuple.findInBook;
			IEnumerable<ITreeItem> items = tuple.items;
			FindReplaceScope findReplaceScope = FindReplaceCommandUtilitites.GetFindReplaceScope(findInBook);
			IEnumerable<ReportElementIdentity> elementIdentities = FindReplaceCommandUtilitites.GetElementIdentities(items);
			// Unlike find all, the timing event covers only the search, not the selection or the
			// message.
			TimingEventSource.Log.EventStarted(EventType.FindNext, string.Empty);
			ElvaVio.OfficeConnect.Locations.Location location = findReplaceService.FindNext(findReplaceScope, elementIdentities);
			TimingEventSource.Log.EventCompleted(EventType.FindNext, string.Empty);
			// A null location from the service means there is no further match.
			if (location != null)
			{
				workbookClient.SelectLocation(location.LocationInfo);
			}
			else
			{
				dialogClient.ShowMessage(Strings.FindReplaceElementNotFound);
			}
		}
	}
}
