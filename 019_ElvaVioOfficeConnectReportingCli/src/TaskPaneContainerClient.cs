/*
 * Keeps one VSTO custom task pane per container identity and builds it from hooks a subclass
 * supplies: the user control, title, styling and a visibility callback. AddTaskPane creates the
 * control and adds a pane to the CustomTaskPaneCollection under the container's top-level window.
 * It stores the pane, the control and three event handlers in a dictionary, styles the pane, then
 * wires the events. Show and Hide with persist false change visibility while a Suppression is
 * active, so the subclass callback is skipped. RemoveTaskPane saves the position, unhooks, removes
 * and disposes the pane, drops the view model and disposes the control. View models are read from
 * a protected dictionary; this class only looks entries up and removes them.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using Microsoft.Office.Tools;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Windows;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using Common = ElvaVio.Common;

	public abstract class TaskPaneContainerClient<TViewModel, TApplicationClient> : IDisposable, ITaskPaneContainerClient<TViewModel>
		where TViewModel : class
		where TApplicationClient : class, IApplicationClient<IRibbonClient, IDocumentContainerClient>
    {
        /// <summary>
        /// Set to null by Dispose(true), after which AddTaskPane and RemoveTaskPane cannot use it.
        /// </summary>
        private CustomTaskPaneCollection customTaskPanes;
        private bool disposedValue;

        protected TApplicationClient ApplicationClient { get; }

        /// <summary>
        /// One entry per container identity. Dictionary.Add in AddTaskPane throws ArgumentException
        /// when the identity already has a pane.
        /// </summary>
        private readonly Dictionary<Common.Identity, CustomTaskPaneInfo> customTaskPaneInfoByWorkbookId = new Dictionary<Common.Identity, CustomTaskPaneInfo>();
        /// <summary>
        /// Checked by the VisibleChanged handler. While it is suppressed, OnTaskPaneVisibleChanged
        /// is not called.
        /// </summary>
        private readonly Common.Suppression visibilityChangedSuppression = new Common.Suppression();

        protected abstract string Title { get; set; }
		protected abstract UserControl CreateUserControl(IDocumentContainerClient containerClient);
		protected abstract void StyleCustomTaskPane(CustomTaskPane customTaskPane);
		/// <summary>
		/// Called with the pane's container identity whenever the pane's visibility changes outside
		/// a suppressed Show or Hide.
		/// </summary>
		protected abstract void OnTaskPaneVisibleChanged(Common.Identity workbookIdentity, CustomTaskPane customTaskPane);
        protected IDictionary<Common.Identity, TViewModel> ViewModels { get; } = new Dictionary<Common.Identity, TViewModel>();
        protected TaskPaneContainerClient(TApplicationClient applicationClient, CustomTaskPaneCollection customTaskPanes)
        {
            ApplicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.customTaskPanes = customTaskPanes ?? throw new ArgumentNullException(nameof(customTaskPanes));
        }

        /// <summary>
        /// An unknown identity gives false instead of throwing.
        /// </summary>
        public bool IsVisible(Common.Identity containerIdentity)
        {
            if (containerIdentity == null)
            {
                throw new ArgumentNullException(nameof(containerIdentity));
            }
            return customTaskPaneInfoByWorkbookId.TryGetValue(containerIdentity, out var taskPaneInfo) && taskPaneInfo.CustomTaskPane.Visible;
        }

        public void Show(Common.Identity containerIdentity)
        {
            if (containerIdentity == null)
            {
                throw new ArgumentNullException(nameof(containerIdentity));
            }
            // ToggleVisibility throws ArgumentException when no pane exists for the identity.
            ToggleVisibility(containerIdentity, true);
        }

        public void Show(Common.Identity containerIdentity, bool persist)
        {
            if (containerIdentity == null)
            {
                throw new ArgumentNullException(nameof(containerIdentity));
            }
            // With persist true, the visibility change reaches OnTaskPaneVisibleChanged. Otherwise
            // any VisibleChanged raised during the assignment is ignored. The finally block
            // resumes the suppression even when ToggleVisibility throws.
            if (persist)
            {
                Show(containerIdentity);
            }
            else
            {
                try
                {
                    visibilityChangedSuppression.Suppress();
                    ToggleVisibility(containerIdentity, true);
                }
                finally
                {
                    visibilityChangedSuppression.Resume();
                }
            }
        }

        public void Hide(Common.Identity containerIdentity)
        {
            if (containerIdentity == null)
            {
                throw new ArgumentNullException(nameof(containerIdentity));
            }
            ToggleVisibility(containerIdentity, false);
        }

        public void Hide(Common.Identity containerIdentity, bool persist)
        {
            if (containerIdentity == null)
            {
                throw new ArgumentNullException(nameof(containerIdentity));
            }
            // Mirrors Show(identity, persist): false hides the pane without notifying
            // OnTaskPaneVisibleChanged.
            if (persist)
            {
                Hide(containerIdentity);
            }
            else
            {
                try
                {
                    visibilityChangedSuppression.Suppress();
                    ToggleVisibility(containerIdentity, false);
                }
                finally
                {
                    visibilityChangedSuppression.Resume();
                }
            }
        }

        public bool Focus(Common.Identity workbookIdentity)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }
            // False when no pane is registered or the pane has no control. Otherwise it is the
            // result of Control.Focus.
            return customTaskPaneInfoByWorkbookId.TryGetValue(workbookIdentity, out var taskPaneInfo)
                ? (taskPaneInfo.CustomTaskPane.Control?.Focus() ?? false)
                : false;
        }

        public TViewModel AddTaskPane(Common.Identity containerIdentity)
        {
            Common.Throw.IfNull(containerIdentity, nameof(containerIdentity));

            // The pane is parented to this container's top-level window, so each workbook window
            // gets its own pane.
            var containerClient = ApplicationClient.GetContainerClient(containerIdentity);
            var userControl = CreateUserControl(containerClient);
            var customTaskPane = customTaskPanes.Add(userControl, Title, containerClient.TopLevelWindow);

            // Each handler captures containerIdentity, so the callbacks know which container they
            // belong to without a reverse lookup.
            EventHandler visibleChangedHandler = (sender, _) =>
            {
                if (!visibilityChangedSuppression.IsSuppressed)
                {
                    OnTaskPaneVisibleChanged(containerIdentity, (CustomTaskPane)sender);
                }
            };

            // When the pane's control is disposed elsewhere, the dictionary entry is dropped
            // through OnTaskPaneControlDisposed.
            EventHandler disposedChangeHandler = (_, __) =>
            {
                OnTaskPaneControlDisposed(containerIdentity);
            };

            EventHandler dockPositionChangedHandler = (sender, _) =>
            {
                SaveTaskPanePosition((CustomTaskPane)sender);
            };

            var taskPaneInfo = new CustomTaskPaneInfo(customTaskPane, userControl, visibleChangedHandler, disposedChangeHandler, dockPositionChangedHandler);
            // Registered before styling, so an exception from a duplicate identity happens before
            // any handler is attached.
            customTaskPaneInfoByWorkbookId.Add(containerIdentity, taskPaneInfo);

            StyleCustomTaskPane(customTaskPane);
            // Handlers are attached only after StyleCustomTaskPane, so visibility or dock changes
            // made while styling do not trigger the callbacks or SaveTaskPanePosition.
            taskPaneInfo.AddEventHandlers();

            // Returns the view model already stored for this identity, or null when ViewModels has
            // none.
            return GetViewModel(containerIdentity);
        }

        public virtual void RemoveTaskPane(Common.Identity containerIdentity)
        {
            Common.Throw.IfNull(containerIdentity, nameof(containerIdentity));

            // Removes and returns the entry in one step. An unknown identity does nothing.
            if (((IDictionary<Common.Identity, CustomTaskPaneInfo>)customTaskPaneInfoByWorkbookId).Remove(containerIdentity, out var taskPaneInfo))
            {
                var customTaskPane = taskPaneInfo.CustomTaskPane;
                if (customTaskPane != null)
                {
                    // Position is saved while the pane is still live. Handlers are removed before
                    // the control is disposed below, so its Disposed event no longer calls
                    // OnTaskPaneControlDisposed.
                    SaveTaskPanePosition(customTaskPane);
                    taskPaneInfo.RemoveEventHandlers();
                    customTaskPanes.Remove(customTaskPane);
                    customTaskPane.Dispose();
                }
                RemoveViewModel(containerIdentity);
                taskPaneInfo.UserControl.Dispose();
            }
        }

		/// <summary>
		/// Default does nothing; it is called on each dock position change and before a pane is
		/// removed.
		/// </summary>
		protected virtual void SaveTaskPanePosition(CustomTaskPane customTaskPane)
		{
		}

        /// <summary>
        /// Centers the window found by the "MsoCommandBar" class name and the pane's title on the
        /// screen that holds the pane's control, using the pane's width and height.
        /// </summary>
        protected static void CenterTaskPane(CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            var screen = Screen.FromControl(customTaskPane.Control);
            Utility.CenterAndSizeWindow(
                screen,
                className: "MsoCommandBar",
                title: customTaskPane.Title,
                width: customTaskPane.Width,
                height: customTaskPane.Height);
        }

        /// <summary>
        /// Same matching as CenterTaskPane, but positions relative to the given owner window
        /// instead of a screen.
        /// </summary>
        private static void CenterTaskPaneByOwnerParent(CustomTaskPane customTaskPane, IntPtr parentHandle)
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            Utility.CenterWindowByOwner(
                parentHandle,
                className: "MsoCommandBar",
                title: customTaskPane.Title,
                width: customTaskPane.Width,
                height: customTaskPane.Height);
        }

        /// <summary>
        /// Runs when a pane's control is disposed while its handlers are attached. Only the
        /// dictionary entry goes; the view model and the pane in the collection are left.
        /// </summary>
        protected virtual void OnTaskPaneControlDisposed(Common.Identity workbookIdentity)
        {
            customTaskPaneInfoByWorkbookId.Remove(workbookIdentity);
        }

        /// <summary>
        /// Iterates the application's open containers, not the dictionary, so a pane whose
        /// container is not among them is not removed.
        /// </summary>
        public void RemoveAll()
        {
			foreach (var containerClient in ApplicationClient.GetAllOpenContainerClients())
            {
                RemoveTaskPane(containerClient.Identity);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // A copy of the values is iterated because disposing a control can raise
                    // Disposed. That calls OnTaskPaneControlDisposed, which would change the
                    // dictionary during enumeration. Panes are not removed from the collection
                    // here.
                    foreach (var taskPaneInfo in new List<CustomTaskPaneInfo>(customTaskPaneInfoByWorkbookId.Values))
                    {
                        taskPaneInfo.UserControl.Dispose();
                    }
                    customTaskPaneInfoByWorkbookId.Clear();
                    customTaskPanes = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// No null check here; a null identity reaches Dictionary.ContainsKey, which throws
        /// ArgumentNullException.
        /// </summary>
        public bool Exists(Common.Identity containerIdentity)
        {
            return customTaskPaneInfoByWorkbookId.ContainsKey(containerIdentity);
        }

        public TViewModel GetViewModel(Common.Identity containerIdentity)
        {
            if (containerIdentity == null)
            {
                throw new ArgumentNullException(nameof(containerIdentity));
            }

            if (ViewModels.TryGetValue(containerIdentity, out var existingViewModel))
            {
                return existingViewModel;
            }

            return default;
        }

        protected virtual void RemoveViewModel(Common.Identity workbookIdentity)
        {
            ViewModels.Remove(workbookIdentity);
        }

        private void ToggleVisibility(Common.Identity workbookIdentity, bool show)
        {
            if (!customTaskPaneInfoByWorkbookId.TryGetValue(workbookIdentity, out var taskPaneInfo))
            {
                // Show, Hide and their persist variants all end here, so each throws for an
                // identity without a pane.
                throw new ArgumentException("No task pane exists for the given identity.");
            }
            taskPaneInfo.CustomTaskPane.Visible = show;
        }

        private IWorkbookClient GetWorkBookClient(Common.Identity workbookIdentity)
        {
            // Null is returned when the container client is not an IWorkbookClient or the lookup
            // throws InvalidOperationException.
            IWorkbookClient workbookClient = null;
            try
            {
                //Get the workbook client to determine the location of the dialog. If we can't find the work book container client
                //it will throw.
                workbookClient = ApplicationClient.GetContainerClient(workbookIdentity) as IWorkbookClient;
            }
            catch (InvalidOperationException)
            {
                //An invalid operation exception can occur if we try to get the workbook container when there are
                //no open workbooks.
            }

            return workbookClient;
        }

        protected virtual void SetCenterLocation(Common.Identity workbookIdentity, CustomTaskPane customTaskPane)
        {
            var workbookClient = GetWorkBookClient(workbookIdentity);

            // Centers relative to the workbook window when a workbook client with a non-zero
            // handle is found. Otherwise it centers on the screen.
            if (workbookClient != null && workbookClient.WindowHandle != IntPtr.Zero)
            {
                CenterTaskPaneByOwnerParent(customTaskPane, workbookClient.WindowHandle);
            }
            else
            {
                CenterTaskPane(customTaskPane);
            }
        }

        /// <summary>
        /// Keeps the exact delegate instances that were subscribed, so RemoveEventHandlers can
        /// unsubscribe the same ones.
        /// </summary>
        private sealed class CustomTaskPaneInfo
        {
            public CustomTaskPane CustomTaskPane { get; private set; }
            public UserControl UserControl { get; private set; }

            private readonly EventHandler visibleChangedHandler;
            private readonly EventHandler disposedHandler;
            private readonly EventHandler dockPositionChangedHandler;

            public CustomTaskPaneInfo(
                CustomTaskPane customTaskPane,
                UserControl userControl,
                EventHandler visibleChangedHandler,
                EventHandler disposedHandler,
                EventHandler dockPositionChangedHandler
            )
            {
                CustomTaskPane = Common.Throw.IfNull(customTaskPane, nameof(customTaskPane));
                UserControl = Common.Throw.IfNull(userControl, nameof(userControl));
                this.visibleChangedHandler = Common.Throw.IfNull(visibleChangedHandler, nameof(visibleChangedHandler));
                this.disposedHandler = Common.Throw.IfNull(disposedHandler, nameof(disposedHandler));
                this.dockPositionChangedHandler = Common.Throw.IfNull(dockPositionChangedHandler, nameof(dockPositionChangedHandler));
            }

            public void AddEventHandlers()
            {
                CustomTaskPane.VisibleChanged += visibleChangedHandler;
                // Disposed is observed on the pane's hosted control, not on the pane itself.
                CustomTaskPane.Control.Disposed += disposedHandler;
                CustomTaskPane.DockPositionChanged += dockPositionChangedHandler;
            }

            public void RemoveEventHandlers()
            {
                CustomTaskPane.VisibleChanged -= visibleChangedHandler;
                CustomTaskPane.Control.Disposed -= disposedHandler;
                CustomTaskPane.DockPositionChanged -= dockPositionChangedHandler;
            }
        }
    }
}
