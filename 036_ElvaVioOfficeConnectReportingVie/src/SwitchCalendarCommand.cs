/*
 * Switches the time of the selected report content items to relative or absolute. The direction is
 * fixed for each instance by toRelative.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public sealed class SwitchCalendarCommand : ReportContentCommand
	{
		public SwitchCalendarCommand(ILocationDefinitionFacade locationDefinitionFacade, bool toRelative) : base(locationDefinitionFacade)
		{
			this.toRelative = toRelative;
		}

		/// <summary>
		/// Enabled only if every item can switch time and at least one item is currently on the
		/// other side. For toRelative = true, one absolute item enables the command, while items
		/// that are all already relative leave it disabled.
		/// </summary>
		protected override bool CanExecute(IEnumerable<ReportContentTreeItem> items)
		{
			if (items == null)
			{
				return false;
			}

			var canSwitchCalendars = false;

			foreach (var item in items)
			{
				if (!item.CanSwitchTime)
				{
					return false;
				}

				if ((item.IsRelativeTime && !toRelative)
					|| (item.IsAbsoluteTime && toRelative))
				{
					canSwitchCalendars = true;
				}
			}
			return canSwitchCalendars;
		}

		protected override void Execute(IEnumerable<ReportContentTreeItem> items)
		{
			LocationDefinitionFacade.SwitchCalendar(items.ToArray(), toRelative);
		}

		private readonly bool toRelative;
	}
}
