/*
 * Closes the find-and-replace task pane of one workbook. The command is enabled only while the
 * container reports the pane visible for that workbook identity, and executing removes the pane
 * for that identity. Both the container and the identity are required at construction.
 */
using System;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class CloseFindReplaceCommand : BaseCommand
    {
        private readonly ITaskPaneContainerClient<FindReplaceViewModel> taskPaneContainerClient;
        private readonly Identity workbookIdentity;

        public CloseFindReplaceCommand(ITaskPaneContainerClient<FindReplaceViewModel> taskPaneContainerClient, Identity workbookIdentity)
        {
            this.taskPaneContainerClient = taskPaneContainerClient ?? throw new ArgumentNullException(nameof(taskPaneContainerClient));
            this.workbookIdentity = workbookIdentity ?? throw new ArgumentNullException(nameof(workbookIdentity));
        }

        protected override bool CanExecuteInternal(object parameter)
        {
           return this.taskPaneContainerClient.IsVisible(this.workbookIdentity);
        }

        protected override void ExecuteInternal(object parameter)
        {
            this.taskPaneContainerClient.RemoveTaskPane(this.workbookIdentity);
        }
    }
}
