/*
 * Opens a view of a single report content item through the location definition facade.
 */
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public sealed class ViewReportContentCommand : ReportContentCommand
	{
		public ViewReportContentCommand(ILocationDefinitionFacade locationDefinitionFacade) : base(locationDefinitionFacade)
		{
		}
		protected override bool CanExecute(IEnumerable<ReportContentTreeItem> items)
		{
			// Enabled only when exactly one item is selected and it reports CanView. Two or more
			// items disable the command, matching the Single call in Execute.
			return items.HasOnlyOneItem() && items.Single().CanView;
		}

		protected override void Execute(IEnumerable<ReportContentTreeItem> items)
		{
			LocationDefinitionFacade.View(items.Single());
		}
	}
}
