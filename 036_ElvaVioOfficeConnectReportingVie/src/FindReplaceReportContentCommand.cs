/*
 * Starts a find, or a replace when built with isReplace true, for one report content item through
 * the location definition facade.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public sealed class FindReplaceReportContentCommand : ReportContentCommand
	{
		private readonly bool isReplace;

		public FindReplaceReportContentCommand(ILocationDefinitionFacade locationDefinitionFacade, bool isReplace)
			: base(locationDefinitionFacade)
		{
			this.isReplace = isReplace;
		}

		/// <summary>
		/// Enabled only for exactly one item whose CanFind is true; a null item counts as false.
		/// </summary>
		protected override bool CanExecute(IEnumerable<ReportContentTreeItem> items)
		{
			if (items.HasOnlyOneItem())
			{
				return items.Single()?.CanFind ?? false;
			}
			return false;
		}

		protected override void Execute(IEnumerable<ReportContentTreeItem> items)
		{
			base.LocationDefinitionFacade.Find(items.ToArray(), isReplace);
		}
	}
}
