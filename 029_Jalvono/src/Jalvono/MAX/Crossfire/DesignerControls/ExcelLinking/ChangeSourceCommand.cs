/*
 * A WPF command that moves linked data to a different source, but only when at most one linked
 * folio is selected. It first widens the selection to every link from the same source, then asks
 * the view model to change the source for all of them.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Briterel.Resources;
using System;
using System.Windows.Input;
namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    public class ChangeSourceCommand : ICommand
    {
        private readonly IManageLinksViewModel viewModel;
        private readonly IDialogClient dialogClient;
        public ChangeSourceCommand(IManageLinksViewModel parent,
            IDialogClient dialogClient)
        {
            this.viewModel = parent ?? throw new ArgumentNullException(paramName: nameof(parent));
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(paramName: nameof(dialogClient));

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
            viewModel.StatusMessage = string.Empty;
            // With more than one selected linked folio id, an error message is shown and the
            // command returns without touching the selection or the source.
            if(viewModel.SelectedLinkedFolioIds.HasMoreThanOneItem())
            {
                dialogClient.ShowMessage(message: StringResources.Crossfire_Linking_ErrorUpdateAllFromSameSource);
                return;
            }
            // The selection is widened before the change so that all links sharing the source are
            // changed together.
            viewModel.SelectAllLinksFromSameSource();
            viewModel.ChangeSourceForLinkedData();
        }
    }
}
