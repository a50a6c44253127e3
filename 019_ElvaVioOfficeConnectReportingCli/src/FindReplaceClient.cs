namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using ElvaVio.OfficeConnect.ViewModels;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// A client that invokes the Find and Replace task pane.
    /// </summary>
    public class FindReplaceClient : TaskPaneDialogClient<FindReplaceViewModel>, IFindReplaceClient
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FindReplaceClient"/> class.
        /// </summary>
        /// <param name="findReplaceTaskPaneContainerClient">
        /// The task pane client.
        /// </param>
        public FindReplaceClient(ITaskPaneContainerClient<FindReplaceViewModel> findReplaceTaskPaneContainerClient)
            : base(findReplaceTaskPaneContainerClient)
        {
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="workbookIdentity">
        /// The workbook identity.
        /// </param>
        /// <param name="viewMode">
        /// The view mode.
        /// </param>
        public void ShowDialog(Identity workbookIdentity, FindReplaceViewMode viewMode)
        {
            ShowDialog(workbookIdentity, viewMode, null);
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="workbookIdentity">
        /// The workbook identity.
        /// </param>
        /// <param name="viewMode">
        /// The view mode.
        /// </param>
        /// <param name="elementIdentitiesToFind">
        /// The report element identifiers to pre selected
        /// </param>
        public void ShowDialog(Identity workbookIdentity, FindReplaceViewMode viewMode, IEnumerable<ReportElementIdentity> elementIdentitiesToFind)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException("workbookIdentity");
            }

            TimingEventSource.Log.EventStarted(EventType.FindReplaceShowDialog, string.Empty);

            // Each workbook gets one task pane, which is created on first use and reused
            // afterwards.
            if (TaskPaneContainerClient.Exists(workbookIdentity))
            {
                TaskPaneContainerClient.Show(workbookIdentity);
            }
            else
            {
                TaskPaneContainerClient.AddTaskPane(workbookIdentity);
                TaskPaneContainerClient.Show(workbookIdentity);
            }

            var viewModel = TaskPaneContainerClient.GetViewModel(workbookIdentity);
            // The mode is set on every call, so reopening an existing pane can switch between Find
            // and Replace.
            viewModel.IsReplaceMode = viewMode == FindReplaceViewMode.Replace;
            var findItems = FindItems(viewModel.FindTree, elementIdentitiesToFind);
            // With no identities, or an empty list, the pane's current selection is left as it is.
            if (!findItems.IsNullOrEmpty())
            {
                viewModel.SelectedFindItems = findItems;
            }
            TimingEventSource.Log.EventCompleted(EventType.FindReplaceShowDialog, string.Empty);
        }

        /// <summary>
        /// Returns null when identities is null. Otherwise it returns exactly one item per
        /// identity, in the same order.
        /// </summary>
        private static IEnumerable<TreeItem> FindItems(IEnumerable<TreeItem> treeItems, IEnumerable<ReportElementIdentity> identities)
        {
            if (identities == null)
            {
                return null;
            }

            // An identity not found in the tree becomes a placeholder item under the
            // unknown-element name with 0 as its second argument, so it can still be selected. The
            // sequence is lazy and runs its search each time it is enumerated.
            return identities.Select(i => TreeHelper.FindTreeItem(treeItems, item => ((item.Value as IdentityTreeItem)?.Value?.Equals(i)) ?? false) ?? new TreeItem(CommonStrings.UnknownElementName, new IdentityTreeItem(CommonStrings.UnknownElementName, 0, i)));
        }
    }
}
