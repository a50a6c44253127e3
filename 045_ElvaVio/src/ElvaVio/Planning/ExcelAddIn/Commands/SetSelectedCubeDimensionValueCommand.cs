/*
 * Binds one cube dimension to a command that takes a tree item holding a dimension value and asks
 * the sheet controller to make that value the dimension's selection. CanExecute also requires the
 * controller to allow overwriting the current sheet.
 */
using System;
using System.Windows.Input;
using ElvaVio.OfficeConnect.Planning.Windows;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.Planning.Client.ExcelPlanning;

namespace ElvaVio.Planning.ExcelAddIn.Commands
{
	internal class SetSelectedCubeDimensionValueCommand : ICommand
	{
		private IPlanningSheetController sheetController;
		/// <summary>
		/// Fixed per instance, so each dimension needs its own command object.
		/// </summary>
		private readonly CubeDimension cubeDimension;

		#region ICommand Implementation

		public event EventHandler CanExecuteChanged;

		public SetSelectedCubeDimensionValueCommand(IPlanningSheetController sheetController,
			CubeDimension cubeDimension)
		{
			this.sheetController = sheetController ?? throw new ArgumentNullException(nameof(sheetController));
			this.cubeDimension = cubeDimension ?? throw new ArgumentNullException(nameof(cubeDimension));
		}

		public bool CanExecute(object parameter)
		{
			return parameter is TreeItem treeItem && treeItem.Value is CubeDimensionValue &&
			       sheetController.CanOverwriteCurrentSheet();
		}

		public void Execute(object parameter)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException(nameof(parameter));
			}

			// A null parameter throws, but any other item type returns quietly without touching
			// the sheet.
			if (!(parameter is TreeItem treeItem && treeItem.Value is CubeDimensionValue cubeDimensionValue))
			{
				return;
			}

			sheetController.SetSelectedCubeDimensionValue(cubeDimension, cubeDimensionValue);
		}

		#endregion
	}
}
