/*
 * Combines two removal actions into one undoable cut. Group removal runs first, and only when
 * groups are to be broken; part contents are removed after it.
 */
using System;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	public class CutElementsAction : ReversibleAction
	{
		RemoveReportPartContentsAction removeReportPartContentAction;
		RemoveReportGroupsAction removeReportGroupsAction;
		/// <summary>
		/// Read by both Execute and Revert, so the group action is reverted only when it was
		/// executed.
		/// </summary>
		bool breakGroups;

		public CutElementsAction(
			RemoveReportPartContentsAction removeReportPartContentAction,
			RemoveReportGroupsAction removeReportGroupsAction,
			bool breakGroups)
		{
			this.removeReportPartContentAction = removeReportPartContentAction ?? throw new ArgumentNullException(nameof(removeReportPartContentAction));
			this.removeReportGroupsAction = removeReportGroupsAction ?? throw new ArgumentNullException(nameof(removeReportGroupsAction));
			this.breakGroups = breakGroups;
		}

		protected override ActionResult ExecuteInternal()
		{
			if (breakGroups)
			{
				removeReportGroupsAction.Execute();
			}
			removeReportPartContentAction.Execute();

			return ActionResult.Success;
		}

		protected override ActionResult RevertInternal()
		{
			// Undone in the opposite order: part contents first, then the groups, if they were
			// broken.
			var result = removeReportPartContentAction.Revert();
			// A failed content revert stops here and returns its result, and the removed groups
			// are left as they are.
			if (result != ActionResult.Success)
			{
				return result;
			}

			if (breakGroups)
			{
				return removeReportGroupsAction.Revert();
			}

			return ActionResult.Success;
		}
	}
}
