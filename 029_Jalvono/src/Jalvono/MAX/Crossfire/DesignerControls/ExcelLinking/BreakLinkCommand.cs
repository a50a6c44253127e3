/*
 * A WPF command that asks the user to confirm and, on yes, tells the manage-links view model to
 * break its linked data. It is always executable. Its CanExecuteChanged accessors discard
 * handlers, so bound controls never re-query it.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Briterel.Resources;
using System;
using System.Windows.Input;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    public class BreakLinkCommand : ICommand
    {
        private readonly IManageLinksViewModel viewModel;
        private readonly IDialogClient dialogClient;
        public BreakLinkCommand(IManageLinksViewModel parent,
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
            // The status message is cleared before the prompt, so an earlier message disappears
            // even when the user answers no.
            viewModel.StatusMessage = string.Empty;
            if (dialogClient.GetYesNoInput(message: StringResources.Crossfire_Linking_AreYouSureBreakLink))
            {
                viewModel.BreakLinkedData();
            }
        }
    }
}
