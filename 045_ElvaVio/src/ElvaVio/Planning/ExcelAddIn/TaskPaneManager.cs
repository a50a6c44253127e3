/*
 * Keeps, for each Excel window, a planning task pane (tree view and view model) and a floating
 * message list pane, both keyed by an integer window id. CreateNewTaskPane builds and registers
 * the planning pane, the lookup members resolve its parts from a window, and ClearUnusedTaskPanes
 * drops panes whose window is no longer open. ShowMessages creates a message list pane on first
 * use and reuses it later. The message list entry leaves the lookup when the pane is hidden, so
 * the next ShowMessages builds a new one. ClearTaskPanes resets planning panes but keeps them,
 * while discarding every message list pane.
 */
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.OfficeConnect.Clients.Helpers;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.Planning.ExcelAddIn.TaskPane;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ElvaVio.Common;
using System.Windows.Forms.Integration;
using Task = System.Threading.Tasks.Task;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Both lookups share the same window id, which lets RemoveTaskPane remove a window's planning
    /// pane and its message list together.
    /// </summary>
    internal class TaskPaneManager
    {
        /// <summary>
        /// Used with the pane title to find the floating message list's native window when
        /// centering it.
        /// </summary>
        private const string MsoCommandBarWindowClassName = "MsoCommandBar";

        private const int MessageListPaneInitialWidth = 800;
        private const int MessageListPaneInitialHeight = 310;

        private readonly ThisAddIn thisAddin;
        private readonly LazySimpleLookup<int, TaskPaneViewContainer> taskPanes = new LazySimpleLookup<int, TaskPaneViewContainer>();
        private readonly LazySimpleLookup<int, MessageListContainer> messageLists = new LazySimpleLookup<int, MessageListContainer>();

        public TaskPaneManager(ThisAddIn thisAddin)
        {
            this.thisAddin = thisAddin ?? throw new ArgumentNullException(nameof(thisAddin));
        }

        /// <summary>
        /// Each Current property wraps the active window in a new ExcelWindowInstance and looks up
        /// by its Id.
        /// </summary>
        internal CustomTaskPane CurrentTaskPane => TaskPane(new ExcelWindowInstance(thisAddin.Application.ActiveWindow));

        internal TaskPaneView CurrentTaskPaneView => TaskPaneView(new ExcelWindowInstance(thisAddin.Application.ActiveWindow));

        internal TaskPaneViewModel CurrentTaskPaneViewModel => TaskPaneViewModel(new ExcelWindowInstance(thisAddin.Application.ActiveWindow));

        internal APTreeView CurrentTreeView => TreeView(new ExcelWindowInstance(thisAddin.Application.ActiveWindow));

        internal APTreeViewModel CurrentViewModel => ViewModel(new ExcelWindowInstance(thisAddin.Application.ActiveWindow));

        /// <summary>
        /// Because of the null-conditional access, these lookups return null when GetValue yields
        /// no container for the id.
        /// </summary>
        internal CustomTaskPane TaskPane(PlanningViewInfo instance) => taskPanes.GetValue(instance.Id)?.CustomTaskPane;

        internal TaskPaneView TaskPaneView(PlanningViewInfo instance) => taskPanes.GetValue(instance.Id)?.TaskPaneView;

        internal TaskPaneViewModel TaskPaneViewModel(PlanningViewInfo instance) => taskPanes.GetValue(instance.Id)?.TaskPaneViewModel;

        internal APTreeView TreeView(PlanningViewInfo instance) => taskPanes.GetValue(instance.Id)?.TreeView;

        internal APTreeViewModel ViewModel(PlanningViewInfo instance) => taskPanes.GetValue(instance.Id)?.TreeViewModel;

        /// <summary>
        /// True only when the pane, its view, the tree view and the tree view model are all
        /// present.
        /// </summary>
        internal bool WorkbookHasTaskPane(PlanningViewInfo instance)
        {
            CustomTaskPane taskPane = TaskPane(instance);
            return taskPane != null && TaskPaneView(instance) != null && TreeView(instance) != null && ViewModel(instance) != null;
        }

        internal void ClearUnusedTaskPanes()
        {
            // On Excel 2010 stale panes are never pruned here.
            if (ExcelAddinUtilities.GetExcelVersion() == ExcelVersion.Excel2010) return;

            HashSet<int> activeWindowIds = new HashSet<int>();
            var windows = thisAddin.Application.Windows;

            foreach (Window window in windows)
            {
                activeWindowIds.Add(window.Hwnd);
            }

            // ToList takes a snapshot of the stale ids first, because RemoveTaskPane removes keys
            // from taskPanes while the loop runs.
            foreach (int id in taskPanes.Keys.Where(id => !activeWindowIds.Contains(id)).ToList())
            {
                RemoveTaskPane(id);
            }
        }

        /// <summary>
        /// Order is: remove the pane from Excel, dispose its view, detach the planning model, then
        /// drop the entry. With no stored pane the method returns early and any message list for
        /// the id stays.
        /// </summary>
        private void RemoveTaskPane(int id)
        {
            TaskPaneViewContainer taskPaneContainer = taskPanes.GetValue(id);
            CustomTaskPane taskPane = taskPaneContainer?.CustomTaskPane;
            if (taskPane == null) return;
            thisAddin.CustomTaskPanes.Remove(taskPane);
            taskPaneContainer.TaskPaneView.Dispose();
            taskPaneContainer.TreeViewModel.DetachPlanningModel();
            taskPanes.Remove(id);

            if (messageLists.TryGetItem(id, out MessageListContainer messageListContainer))
            {
                messageLists.Remove(id);
                if (messageListContainer?.CustomTaskPane != null)
                {
                    thisAddin.CustomTaskPanes.Remove(messageListContainer.CustomTaskPane);
                }
            }
        }

        internal void CreateNewTaskPane(Window window, PlanningModel planningModel)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            // The pane gets this id as its key, and the Current lookups and ClearUnusedTaskPanes
            // later look it up again.
            int id = ExcelAddinUtilities.GetWindowId(window);

            TaskPaneViewModel taskPaneViewModel = new TaskPaneViewModel();
            // SafeDisposableExecute builds the TaskPaneView from the factory passed as the second
            // argument and hands it to this setup action.
            GeneralUtility.SafeDisposableExecute(taskPaneView =>
            {
                CustomTaskPane taskPane = thisAddin.CustomTaskPanes.Add(taskPaneView, Strings.PlanningTaskPaneName, window);
                taskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionLeft;
                using (Graphics graphics = taskPane.Control.CreateGraphics())
                {
                    // A 345 pixel width is converted to points and then multiplied by the display
                    // scale factor read from the pane control's graphics.
                    taskPane.Width = (int)(SizeUtility.PixelSizeToPoints(345f) * GraphicsUtility.GetScaleFactor(graphics));
                }
                // The pane starts hidden and is shown elsewhere.
                taskPane.Visible = false;

                var viewModel = new APTreeViewModel(
                    thisAddin,
                    new PlanningCubeSheetHelper(thisAddin),
                    thisAddin.ActivePlanningViewInfo);

                viewModel.AttachPlanningModel(planningModel);
                taskPaneView.APTreeView.SetViewModel(viewModel);

                // Only a change to ShowCubeSheetInfo repaints the view; the name is compared
                // ordinally.
                viewModel.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName.Equals(nameof(APTreeViewModel.ShowCubeSheetInfo), StringComparison.Ordinal))
                    {
                        taskPaneView.Refresh();
                    }
                };

                // Assigning through the indexer replaces any container already stored for this id.
                taskPanes[id] = new TaskPaneViewContainer
                {
                    TreeView = taskPaneView.APTreeView,
                    TaskPaneView = taskPaneView,
                    TaskPaneViewModel = taskPaneViewModel,
                    TreeViewModel = viewModel,
                    CustomTaskPane = taskPane
                };
            }, () => new TaskPaneView(taskPaneViewModel));
        }

        internal void UpdateTaskPaneContext(PlanningViewInfo applicationInstance)
        {
            // Does nothing when no tree view model is registered for the instance.
            ViewModel(applicationInstance)?.LoadSheetContext();
        }

        public void ClearTaskPanes()
        {
            foreach (var container in taskPanes.Values)
            {
                if (container != null)
                {
                    container.TaskPaneViewModel?.SetVersionComparisonInfo(null);
                    container.TaskPaneViewModel?.SetTruncationInfo(false, 0, 0);
                    // Control.IsDisposed is checked so that Visible is set only on a pane whose
                    // control is still alive.
                    if (container.CustomTaskPane?.Control.IsDisposed == false)
                    {
                        container.CustomTaskPane.Visible = false;
                    }

                    // The tree view model is detached and cleared but the container stays in
                    // taskPanes, so the pane can be reused for the window.
                    if (container.TreeViewModel != null)
                    {
                        container.TreeViewModel.DetachPlanningModel();
                        container.TreeViewModel.Clear();
                    }
                }
            }

            // Unlike planning panes, message list panes are removed from Excel and forgotten.
            foreach (var container in messageLists.Values)
            {
                thisAddin.CustomTaskPanes.Remove(container.CustomTaskPane);
            }

            messageLists.Clear();
        }

        public void ShowMessages(Window window, IEnumerable<DocumentMessage> messages)
        {
            // A null or empty message set closes any open list for the window instead of showing
            // an empty pane.
            if (messages.IsNullOrEmpty())
            {
                CloseMessagesList(window);
                return;
            }

            int windowId = ExcelAddinUtilities.GetWindowId(window);
            bool newPaneCreated = false;
            if (!messageLists.TryGetItem(windowId, out MessageListContainer messageListContainer))
            {
                var viewModel = new MessageListViewModel(new LocationSelectionClient(thisAddin.Application), () => CloseMessagesList(window));
                // The WPF MessageList is hosted in an ElementHost inside a UserControl, because
                // the custom pane collection is given a Windows Forms control.
                ElementHost elementHost = GeneralUtility.SafeDisposableExecute(host =>
                {
                    host.Child = new MessageList { DataContext = viewModel };
                    host.Dock = DockStyle.Fill;
                }, () => new ElementHost());
                UserControl containerControl = GeneralUtility.SafeDisposableExecute(userControl =>
                {
                    userControl.Dock = DockStyle.Fill;
                }, () => new UserControl());
                containerControl.Controls.Add(elementHost);

                messageListContainer = new MessageListContainer
                {
                    CustomTaskPane = thisAddin.CustomTaskPanes.Add(containerControl, Strings.MessageListPaneTitle),
                    ViewModel = viewModel
                };
                messageLists.Add(windowId, messageListContainer);
                // Hiding the pane, by the user or by code, removes its entry, so the next call
                // builds a fresh pane instead of reusing this one.
                messageListContainer.CustomTaskPane.VisibleChanged += (sender, e) =>
                {
                    if (!messageListContainer.CustomTaskPane.Visible)
                    {
                        messageLists.Remove(windowId);
                    }
                };

                // The pane floats at 800 by 310 rather than docking.
                messageListContainer.CustomTaskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionFloating;
                messageListContainer.CustomTaskPane.Width = MessageListPaneInitialWidth;
                messageListContainer.CustomTaskPane.Height = MessageListPaneInitialHeight;

                newPaneCreated = true;
            }

            messageListContainer.ViewModel.LoadMessages(messages);
            messageListContainer.CustomTaskPane.Visible = true;

            // Centering happens only when the pane was just created, so a pane the user has moved
            // keeps its position on later calls.
            if (newPaneCreated)
            {
                // The window id is used directly as a native handle. If it is zero, the pane is
                // centered on the screen showing its control.
                IntPtr nativeWindow = new IntPtr(windowId);
                if (nativeWindow != IntPtr.Zero)
                {
                    Utility.CenterWindowByOwner(
                        nativeWindow,
                        MsoCommandBarWindowClassName,
                        messageListContainer.CustomTaskPane.Title,
                        messageListContainer.CustomTaskPane.Width,
                        messageListContainer.CustomTaskPane.Height);
                }
                else
                {
                    CenterAndSizeWindow(
                        Screen.FromControl(messageListContainer.CustomTaskPane.Control),
                        MsoCommandBarWindowClassName,
                        messageListContainer.CustomTaskPane.Title,
                        messageListContainer.CustomTaskPane.Width,
                        messageListContainer.CustomTaskPane.Height);
                }
            }

            // OC-13836 Task Pane UI can frequently repaint when the window is not visible, causing high CPU usage
            // The root cause of this is unclear, so we're using this increasingly-common fix as a workaround.
            messageListContainer.CustomTaskPane.Control.Refresh();
        }

        public void CloseMessagesList(Window window)
        {
            int windowId = ExcelAddinUtilities.GetWindowId(window);
            // With no list for the window this does nothing.
            if (messageLists.TryGetItem(windowId, out MessageListContainer messageListContainer))
            {
                messageListContainer.CustomTaskPane.Visible = false;
                messageLists.Remove(windowId);
            }
        }

        /// <summary>
        /// Only empties both lookups; panes are neither removed from Excel nor disposed here.
        /// </summary>
        internal void Clear()
        {
            taskPanes.Clear();
            messageLists.Clear();
        }

        /// <summary>
        /// Finds the top-level window by class name and title and moves it to the middle of the
        /// screen's working area. Example: working area X 0, width 1920, pane width 800 gives x =
        /// max(0, 0 + 560) = 560. A width of 2000 gives (1920 - 2000) / 2 = -40, clamped to 0, so
        /// the left edge stays on screen.
        /// </summary>
        private static void CenterAndSizeWindow(Screen screen, string windowClassName, string windowTitle, int width, int height)
        {
            IntPtr handle = NativeMethods.FindWindowW(windowClassName, windowTitle);
            if (handle != IntPtr.Zero)
            {
                System.Drawing.Rectangle workArea = screen.WorkingArea;
                int x = Math.Max(workArea.X, workArea.X + ((workArea.Width - width) / 2));
                int y = Math.Max(workArea.Y, workArea.Y + ((workArea.Height - height) / 2));
                NativeMethods.MoveWindow(handle, x, y, width, height, true);
                // DoEvents processes pending window messages so the move and resize take effect
                // right away.
                System.Windows.Forms.Application.DoEvents();
            }
        }
    }
}
