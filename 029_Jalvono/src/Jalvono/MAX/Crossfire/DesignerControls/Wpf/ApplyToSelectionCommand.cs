/*
 * WPF command that takes the first TreeItem from its parameter and, if that item has a value,
 * hands it to the view model's ApplyToSelection. CanExecute is always true.
 */
using Jalvono.MAX.Crossfire.DesignerControls.Wpf.ViewModels;
using ElvaVio.OfficeConnect.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Jalvono.MAX.Crossfire.DesignerControls.Wpf
{
  public class ApplyToSelectionCommand : ICommand
  {
    private readonly ExcelLinksViewModel linksViewModel;

    public ApplyToSelectionCommand(ExcelLinksViewModel viewmodel)
    {
      if (viewmodel == null)
      {
        throw new ArgumentNullException("viewmodel");
      }

      this.linksViewModel = viewmodel;
      // Any view model property change raises CanExecuteChanged so bound controls query CanExecute
      // again.
      viewmodel.PropertyChanged += (s, e) => (this.CanExecuteChanged)?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      if (parameter != null)
      {
        TreeItem selectedTreeItem = SelectTreeItem(parameter);
        if (selectedTreeItem != null && selectedTreeItem.Value != null)
        {
          linksViewModel.ApplyToSelection(selectedTreeItem);
        }
      }
    }

    private static TreeItem SelectTreeItem(object parameter)
    {
      // Returns null for a non-TreeItem sequence or an empty one, so Execute then does nothing.
      return (parameter as IEnumerable<TreeItem>)?.FirstOrDefault();
    }
  }
}
