/*
 * Handles the select-all checkbox of the links grid. It copies the view model's AreAllSelected
 * value onto every row in the source view, then recomputes which operations apply.
 */
using System;
using System.Windows.Input;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    public class SelectAllCommand : ICommand
    {
        private readonly IManageLinksViewModel viewModel;
        public SelectAllCommand(IManageLinksViewModel parent)
        {
            this.viewModel = parent ?? throw new ArgumentNullException(paramName: nameof(parent));  
        }
        public event EventHandler CanExecuteChanged
        {
            add {}
            remove {}
        }
        public bool CanExecute(object parameter)
        {
            return true;
        }
        public void Execute(object parameter)
        {
            // The value is read here, before any flag changes. When neither flag is set, a click
            // only marks the selection as user-made and leaves the rows alone. Later clicks apply
            // this value: true selects every row, false clears every row.
            bool matchAreAllSelected = viewModel.AreAllSelected;
            if (viewModel.AreAllSelected == false && viewModel.AreAllSelectedByUser == false)
            {
                viewModel.AreAllSelectedByUser = true;
                return;
            }
            viewModel.AreAllSelectedByUser = true;
            if (viewModel.LinkedDataItemsSourceView != null)
            {
                foreach (LinkedDataItem link in viewModel.LinkedDataItemsSourceView)
                {
                   link.IsSelected = matchAreAllSelected;
                }
            }

            viewModel.DetermineOperationsForLinks(calledFromSelectedItemCommand: false);
        }
    }
}
