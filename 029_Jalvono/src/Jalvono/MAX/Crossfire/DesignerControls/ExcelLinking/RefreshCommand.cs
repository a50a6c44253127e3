/*
 * A WPF command that refreshes the selected linked data. If all selected links share one source it
 * refreshes right away. Otherwise it asks whether to extend the selection to every link from the
 * same source, widens the selection on yes, and then refreshes either way.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Briterel.Resources;
using System;
using System.Windows.Input;
namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    public class RefreshCommand : ICommand
    {
        private readonly IManageLinksViewModel viewModel;
        private readonly IDialogClient dialogClient;
        public RefreshCommand(IManageLinksViewModel parent,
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
            bool refreshFromSameSource = viewModel.AreAllLinksSelectedFromSameSource();
            if (refreshFromSameSource)
            {
                viewModel.RefreshLinkedData();
                return;
            }
            if (dialogClient.GetYesNoInput(message: StringResources.Crossfire_Linking_UpdateAllFromSameSource))
            {
                viewModel.SelectAllLinksFromSameSource();
            }
            // Answering no still refreshes, using only the links the user had selected.
            viewModel.RefreshLinkedData();
        }
    }
}
