/*
 * Connects drag and drop to the tree actions manager. A passing CanExecute query starts the drag,
 * executing performs the drop, and Cancel aborts it.
 */
using System;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	public class ItemDragCommand : BaseCommand, IDragDropCommand
	{
		private readonly ITreeActionsManager treeActionsManager;

		public ItemDragCommand(ITreeActionsManager treeActionsManager)
		{
			this.treeActionsManager = treeActionsManager;
		}

		/// <summary>
		/// Exceptions from cancelling are logged and swallowed, except critical ones, which are
		/// rethrown.
		/// </summary>
		public void Cancel()
		{
			try
			{
				treeActionsManager.CancelDragDrop();
			}
			catch (Exception exception)
			{
				Logger.LogException(exception);
				if (exception.IsCriticalException())
				{
					throw;
				}
			}
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			IEnumerable<TreeItem> treeItems = parameter as IEnumerable<TreeItem>;
			IEnumerable<ITreeItem> items = ((treeItems != null) ? treeItems.Select((TreeItem i) => i.Value).Cast<ITreeItem>() : null);
			// A passing check has a side effect: it calls OnBeginDragDrop outside the dispatcher
			// call, so each passing query begins the drag again.
			if (RunOnCurrentDispatcher(() => treeActionsManager.CanApply(items)))
			{
				treeActionsManager.OnBeginDragDrop(items);
				return true;
			}
			return false;
		}

		protected override void ExecuteInternal(object parameter)
		{
			RunOnCurrentDispatcher(() => treeActionsManager.OnDragDrop());
		}
	}
}
