using System;
using System.Windows.Input;
using ElvaVio.OfficeConnect.ViewModels;

namespace ElvaVio.Planning.ExcelAddIn.TaskPane
{
	/// <summary>
	/// Base of the commands bound to the task pane trees: it runs for a tree item holding a value of
	/// type T and hands that value on.
	/// </summary>
	internal abstract class TreeItemValueCommand<T> : ICommand where T : class
	{
		protected TreeItemValueCommand(IPlanningSheetController sheetController)
		{
			SheetController = sheetController ?? throw new ArgumentNullException(nameof(sheetController));
		}

		/// <summary>
		/// Never raised here, so bound controls re-query CanExecute only when the framework prompts
		/// them.
		/// </summary>
		public event EventHandler CanExecuteChanged;

		protected IPlanningSheetController SheetController { get; }

		public bool CanExecute(object parameter)
		{
			return parameter is TreeItem treeItem && treeItem.Value is T value && CanExecute(value);
		}

		public void Execute(object parameter)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException(nameof(parameter));
			}

			if (parameter is TreeItem treeItem && treeItem.Value is T value)
			{
				Execute(value);
			}
		}

		protected virtual bool CanExecute(T value) => SheetController.CanOverwriteCurrentSheet();

		protected abstract void Execute(T value);
	}
}
