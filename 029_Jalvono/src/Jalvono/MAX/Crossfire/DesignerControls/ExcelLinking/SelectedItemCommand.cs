/*
 * Reacts to one row's checkbox, with the state passed as text. Text that bool.TryParse reads as
 * true only recomputes the available operations. False, null or unparsable text first clears both
 * select-all flags.
 */
using System;
using System.Windows.Input;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    public class SelectedItemCommand : ICommand
    {
        private readonly IManageLinksViewModel viewModel;

        public SelectedItemCommand(IManageLinksViewModel parent)
        {
            this.viewModel = parent ?? throw new ArgumentNullException(paramName: nameof(parent));
        }
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }
        public bool CanExecute(object parameter)
        {
            return true;
        }
        public void Execute(object parameter)
        {
            bool result, succeded = bool.TryParse(value: parameter as string, result: out result);
            if (succeded && result)
            {
                viewModel.DetermineOperationsForLinks(calledFromSelectedItemCommand: true);
                return;
            }
            // Both flags are cleared before DetermineOperationsForLinks, so it runs with
            // select-all off.
            viewModel.AreAllSelectedByUser = false;
            viewModel.AreAllSelected = false;
            viewModel.DetermineOperationsForLinks(calledFromSelectedItemCommand: false);
        }
    }
}
