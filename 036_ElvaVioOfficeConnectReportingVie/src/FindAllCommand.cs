/*
 * Finds every location of the selected report elements, in the active sheet or the whole workbook,
 * and hands them to the callback given at construction. The parameter is a two-element array
 * holding a find-in-book flag and tree items, unpacked by FindReplaceCommandUtilitites. When
 * nothing is found the user is told.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Operations;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class FindAllCommand : RelayCommand
	{
		private readonly IFindReplaceService findReplaceService;

		private readonly IDialogClient dialogClient;

		public FindAllCommand(IFindReplaceService findReplaceService, IDialogClient dialogClient, Action<object> execute) : base(execute)
		{
			this.findReplaceService = findReplaceService ?? throw new ArgumentNullException("findReplaceService");
			this.dialogClient = dialogClient ?? throw new ArgumentNullException("dialogClient");
		}

		/// <summary>
		/// Enabled only when every item wraps a ReportElementIdentity. A non-null parameter of
		/// another shape throws from the cast helper instead of returning false.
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
			// The timing event brackets both the search and the callback, so handler time is
			// included.
			TimingEventSource.Log.EventStarted(EventType.FindAll, string.Empty);
			IEnumerable<Location> locations = findReplaceService.FindAll(findReplaceScope, elementIdentities);
			base.Action(locations);
			TimingEventSource.Log.EventCompleted(EventType.FindAll, string.Empty);
			// The message comes after the callback, so the callback also runs with an empty
			// sequence.
			if (!locations.Any())
			{
				dialogClient.ShowMessage(Strings.FindReplaceElementNotFound);
			}
		}
	}
}
