/*
 * Shows the message list in a dockable custom task pane for each workbook. The pane's dock
 * position, height and width are read from and written back to the application settings.
 * CreateUserControl wraps a WPF MessageList in an ElementHost inside a WinForms UserControl. The
 * list's view model is built from the workbook client and stored under the workbook's identity in
 * the base class's ViewModels. When a pane becomes visible it is centred and given focus.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto.TaskPane;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;
using Microsoft.Office.Tools;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    public class MessageListTaskPaneContainerClient : DockableCustomTaskPaneContainerClient<MessageListViewModel>
    {
        protected override string Title { get; set; }

        protected override int TaskPaneDockPosition
        {
            get => ApplicationClient.ApplicationSettings.MessageTaskPaneDockPosition;
            set => ApplicationClient.ApplicationSettings.MessageTaskPaneDockPosition = value;
        }

        protected override int TaskPaneHeight
        {
            get => ApplicationClient.ApplicationSettings.MessageTaskPaneHeight;
            set => ApplicationClient.ApplicationSettings.MessageTaskPaneHeight = value;
        }

        protected override int TaskPaneWidth
        {
            get => ApplicationClient.ApplicationSettings.MessageTaskPaneWidth;
            set => ApplicationClient.ApplicationSettings.MessageTaskPaneWidth = value;
        }


        public MessageListTaskPaneContainerClient(ISpreadsheetApplicationClient applicationClient, CustomTaskPaneCollection customTaskPanes) : base(applicationClient, customTaskPanes)
        {
            // Title is set once here from the resource strings and is not changed anywhere else in
            // this class.
            Title = Strings.MessageListTaskPaneTitle;
        }

        protected override UserControl CreateUserControl(IDocumentContainerClient containerClient)
        {
            if (containerClient == null)
            {
                throw new ArgumentNullException(nameof(containerClient));
            }
            // Only workbook clients are accepted, because the view model is built from an
            // IWorkbookClient.
            if (!(containerClient is IWorkbookClient excelWorkbookClient))
            {
                throw new ArgumentException($"Value must be of type {typeof(IWorkbookClient)}", nameof(containerClient)); 
            }

            var identity = containerClient.Identity;

            IMessageListViewModel viewModel = new MessageListViewModel(excelWorkbookClient);
            // The WPF message list takes the view model as its DataContext, and the host fills the
            // pane.
            ElementHost elementHost = GeneralUtility.SafeDisposableExecute<ElementHost>(host => {
                host.Child = new MessageList
                {
                    DataContext = viewModel
                };
                host.Dock = System.Windows.Forms.DockStyle.Fill;
            }, () => new ElementHost());

            // The view model is stored under the container's identity so the base class can reach
            // it for that workbook.
            ViewModels[identity] = (MessageListViewModel)viewModel;

            return GeneralUtility.SafeDisposableExecute<UserControl>(userControl => {
                userControl.Dock = System.Windows.Forms.DockStyle.Fill;
                
                userControl.Controls.Add(elementHost);
            }, () => new UserControl());
        }

        protected override void OnTaskPaneVisibleChanged(Identity workbookIdentity, CustomTaskPane customTaskPane)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            // Only the change to visible does anything; hiding the pane is ignored.
            if (customTaskPane.Visible == true)
            {
                SetCenterLocation(workbookIdentity, customTaskPane);
                Focus(workbookIdentity);
            }
        }
    }
}
