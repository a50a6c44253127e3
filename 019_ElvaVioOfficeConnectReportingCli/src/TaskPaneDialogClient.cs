/*
 * Exposes a task pane container as an IModelessDialogClient: closing removes the task panes, and
 * visibility queries go to the container. Every call delegates straight to the wrapped
 * ITaskPaneContainerClient.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using Common = ElvaVio.Common;

    public class TaskPaneDialogClient<TViewModel> : IModelessDialogClient
        where TViewModel : class
    {
        protected ITaskPaneContainerClient<TViewModel> TaskPaneContainerClient { get; }

        public TaskPaneDialogClient(ITaskPaneContainerClient<TViewModel> taskPaneContainerClient)
        {
            TaskPaneContainerClient = Common.Throw.IfNull(taskPaneContainerClient, nameof(taskPaneContainerClient));
        }

        public void CloseAll()
        {
            TaskPaneContainerClient.RemoveAll();
        }

        /// <summary>
        /// The identity is null-checked before it is passed on. Removing a pane that is not
        /// registered is left to the container.
        /// </summary>
        public void Close(Common.Identity workbookIdentity)
        {
            TaskPaneContainerClient.RemoveTaskPane(Common.Throw.IfNull(workbookIdentity, nameof(workbookIdentity)));
        }

        public bool IsVisible(Common.Identity workbookIdentity)
        {
            return TaskPaneContainerClient.IsVisible(Common.Throw.IfNull(workbookIdentity, nameof(workbookIdentity)));
        }
    }
}
