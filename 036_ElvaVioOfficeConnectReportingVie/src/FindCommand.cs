/*
 * Starts a find for a single selected tree item through the tree actions manager.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class FindCommand : BaseCommand
	{
		private readonly ITreeActionsManager treeActionsManager;

		public FindCommand(ITreeActionsManager treeActionsManager)
		{
			this.treeActionsManager = treeActionsManager ?? throw new ArgumentNullException("treeActionsManager");
		}

		/// <summary>
		/// Enabled only for a collection of exactly one TreeItem that is selectable, and then only
		/// when the manager's CanFind allows it.
		/// </summary>
		protected override bool CanExecuteInternal(object parameter)
		{
			if (parameter is ICollection<TreeItem> { Count: 1 } collection && (collection.SingleOrDefault()?.IsSelectable ?? false))
			{
				return treeActionsManager.CanFind;
			}
			return false;
		}

		protected override void ExecuteInternal(object parameter)
		{
			// Each TreeItem's Value is unwrapped before the items are handed over.
			treeActionsManager.Find(FindReplaceCommandUtilitites.CastTreeItemsParameter(parameter));
		}
	}
}
