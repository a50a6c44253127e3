/*
 * Base for commands that act on items picked in the report content tree. It turns the command
 * parameter into ReportContentTreeItem values and passes them to the derived CanExecute and
 * Execute only when there is at least one item.
 */
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public abstract class ReportContentCommand : BaseCommand
	{
		protected ILocationDefinitionFacade LocationDefinitionFacade { get; }

		protected ReportContentCommand(ILocationDefinitionFacade locationDefinitionFacade)
		{
			LocationDefinitionFacade = locationDefinitionFacade ?? throw new System.ArgumentNullException(nameof(locationDefinitionFacade));
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			if (parameter == null)
			{
				return false;
			}

			var items = CastReportContentItemsParameter(parameter);
			if (items.IsNullOrEmpty())
			{
				return false;
			}

			return CanExecute(items);
		}

		protected override void ExecuteInternal(object parameter)
		{
			if (parameter == null)
			{
				return;
			}

			var items = CastReportContentItemsParameter(parameter);
			if (items.IsNullOrEmpty())
			{
				return;
			}

			Execute(items);
		}

		/// <summary>
		/// Any parameter that is not a TreeItem sequence becomes an empty sequence, which both
		/// callers treat as nothing to do. Cast is lazy, so a tree item of another type throws
		/// InvalidCastException only when the sequence is enumerated.
		/// </summary>
		private static IEnumerable<ReportContentTreeItem> CastReportContentItemsParameter(object parameter)
		{
			return (parameter as IEnumerable<ElvaVio.OfficeConnect.ViewModels.TreeItem>)?.Cast<ReportContentTreeItem>() ?? Enumerable.Empty<ReportContentTreeItem>();
		}

		protected abstract bool CanExecute(IEnumerable<ReportContentTreeItem> items);

		protected abstract void Execute(IEnumerable<ReportContentTreeItem> items);
	}
}
