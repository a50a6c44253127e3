/*
 * WPF command that takes the first TreeItem from its parameter and, when it carries a value,
 * passes it to the view model's RefreshSource. CanExecute always returns true.
 */
using Jalvono.MAX.Crossfire.DesignerControls.Wpf.ViewModels;
using ElvaVio.OfficeConnect.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Jalvono.MAX.Crossfire.DesignerControls.Wpf
{
  public class RefreshSourceCommand : ICommand
  {
    private readonly ExcelLinksViewModel linksViewModel;

    public RefreshSourceCommand(ExcelLinksViewModel viewmodel)
    {
      if (viewmodel == null)
      {
        throw new ArgumentNullException("viewmodel");
      }

      this.linksViewModel = viewmodel;
      // Every property change on the view model raises CanExecuteChanged, which prompts bound
      // controls to re-query.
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
          linksViewModel.RefreshSource(selectedTreeItem);
        }
      }
    }

    private static TreeItem SelectTreeItem(object parameter)
    {
      // A parameter that is not an IEnumerable<TreeItem>, or an empty sequence, yields null, and
      // Execute then does nothing.
      return (parameter as IEnumerable<TreeItem>)?.FirstOrDefault();
    }
  }
}
