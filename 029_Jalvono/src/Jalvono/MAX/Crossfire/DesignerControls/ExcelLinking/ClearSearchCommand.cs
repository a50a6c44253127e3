/*
 * A WPF command that empties the manage-links view model's search text. It takes no parameter, is
 * always executable, and discards CanExecuteChanged handlers because its availability never
 * changes.
 */
using System;
using System.Windows.Input;
namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    public class ClearSearchCommand : ICommand
    {
        private readonly IManageLinksViewModel viewModel;
        public ClearSearchCommand(IManageLinksViewModel parent)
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
            viewModel.SearchText = string.Empty;
        }
    }
}
