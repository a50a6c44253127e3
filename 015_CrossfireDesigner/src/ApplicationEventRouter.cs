/*
 * Routes Excel application events, the close and protection monitors' events, and the copy, cut
 * and paste keys to the ApplicationViewModel and its clients. A handler usually reads the workbook
 * name for its start and end log lines, wraps a fresh WorkbookClient around the COM workbook, and
 * passes it to the view model, the session, data storage or the ribbon. Several handlers do their
 * work only while the session is logged in. Each event handler runs its body through
 * HandleException, which logs and swallows non-critical exceptions so they never reach Excel's
 * event call. Subscribe must run before Unsubscribe, because the keyboard source is only stored
 * there, and Unsubscribe ends the monitors' use by disposing them.
 */
using System;
using System.Diagnostics.Contracts;
using ElvaVio.Common;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Windows;
using Microsoft.Office.Interop.Excel;

namespace CrossfireDesigner
{
    /// <summary>
    /// Holds no per-workbook state of its own: each handler builds its WorkbookClient from the COM
    /// object it receives, so two events for the same workbook get separate client instances.
    /// </summary>
    public sealed class ApplicationEventRouter
    {
        /// <summary>
        /// Central target of every handler; the session, storage, ribbon and task pane clients are
        /// all reached through it.
        /// </summary>
        private readonly ApplicationViewModel applicationViewModel;
        private readonly Application application;
        /// <summary>
        /// Built in the constructor but only wired to handlers in Subscribe, and disposed in
        /// Unsubscribe.
        /// </summary>
        private readonly WorkbookClosedMonitor workbookClosedMonitor;
        private readonly WorkbookProtectionStateMonitor workbookProtectionStateMonitor;

        /// <summary>
        /// Set only by Subscribe and read by Unsubscribe, so the same source the handlers were
        /// attached to is the one they are detached from.
        /// </summary>
        private IKeyboardEvents keyboardEvents;

        public ApplicationEventRouter(ApplicationViewModel applicationViewModel, Application application)
        {
            this.applicationViewModel = applicationViewModel ??
                throw new ArgumentNullException(nameof(applicationViewModel));
            this.application = application ?? throw new ArgumentNullException(nameof(application));

            // Both monitors share the Excel application and the application client with the rest
            // of the view model.
            this.workbookClosedMonitor = new WorkbookClosedMonitor(application, this.applicationViewModel.ApplicationClient);
            this.workbookProtectionStateMonitor = new WorkbookProtectionStateMonitor(
                application,
                this.applicationViewModel.ApplicationClient);
        }

        /// <summary>
        /// Subscribes the handlers to Excel's application events, to the copy, cut and paste keys
        /// and to the monitors' events.
        /// </summary>
        public void Subscribe(IKeyboardEvents keyboardEvents)
        {
            // The cast to the events interface picks Excel's events over the Application members
            // that share their names, such as the NewWorkbook method.
            var events = (AppEvents_Event)this.application;
            events.NewWorkbook += this.OnNewWorkbook;
            events.WorkbookBeforeClose += this.OnWorkbookBeforeClose;
            events.WorkbookActivate += this.OnWorkbookActivate;
            events.SheetActivate += this.OnSheetActivate;
            events.SheetSelectionChange += this.OnSheetSelectionChange;
            events.WindowActivate += this.OnWindowActivate;
            events.WorkbookBeforeSave += this.OnWorkbookBeforeSave;
            events.WorkbookAfterSave += this.OnWorkbookAfterSave;
            events.WorkbookOpen += this.OnWorkbookOpen;
            this.workbookClosedMonitor.WorkbookAfterClose += this.WorkbookAfterClose;
            this.workbookProtectionStateMonitor.WorkbookEditableStateChanged += this.WorkbookEditableStateChanged;
            this.workbookProtectionStateMonitor.WorkbookProtectStructureChanged += this.WorkbookProtectStructureChanged;
            // Stored before the three key handlers are attached so that Unsubscribe can detach
            // them from this same instance.
            this.keyboardEvents = keyboardEvents;
            this.keyboardEvents.Copy += this.OnCopy;
            this.keyboardEvents.Cut += this.OnCut;
            this.keyboardEvents.Paste += this.OnPaste;
        }

        /// <summary>
        /// Undoes <see cref="Subscribe"/> and stops the monitors.
        /// </summary>
        public void Unsubscribe()
        {
            // Same cast as in Subscribe; removing a handler that was never added leaves the event
            // unchanged.
            var events = (AppEvents_Event)this.application;
            events.NewWorkbook -= this.OnNewWorkbook;
            events.WorkbookBeforeClose -= this.OnWorkbookBeforeClose;
            events.WorkbookActivate -= this.OnWorkbookActivate;
            events.SheetActivate -= this.OnSheetActivate;
            events.SheetSelectionChange -= this.OnSheetSelectionChange;
            events.WindowActivate -= this.OnWindowActivate;
            events.WorkbookBeforeSave -= this.OnWorkbookBeforeSave;
            events.WorkbookAfterSave -= this.OnWorkbookAfterSave;
            events.WorkbookOpen -= this.OnWorkbookOpen;
            this.workbookClosedMonitor.WorkbookAfterClose -= this.WorkbookAfterClose;
            this.workbookProtectionStateMonitor.WorkbookEditableStateChanged -= this.WorkbookEditableStateChanged;
            this.workbookProtectionStateMonitor.WorkbookProtectStructureChanged -= this.WorkbookProtectStructureChanged;
            this.keyboardEvents.Copy -= this.OnCopy;
            this.keyboardEvents.Cut -= this.OnCut;
            this.keyboardEvents.Paste -= this.OnPaste;
            // The monitors are disposed only after their events are detached, so no handler is
            // called during disposal.
            this.workbookClosedMonitor.Dispose();
            this.workbookProtectionStateMonitor.Dispose();
        }

        private void OnNewWorkbook(Workbook Wb)
        {
            HandleException(
                () =>
                {
                    // Read once so the start and end log lines name the same workbook.
                    string fullName = Wb.FullName;
                    Logger.WriteVerbose($"New workbook creation has started for {fullName}");
                    // A new workbook only needs the ribbon refreshed; no document is loaded and no
                    // login check is made.
                    this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateAllControls();
                    Logger.WriteVerbose($"New workbook creation has ended for {fullName}");
                });
        }

        private void OnWorkbookBeforeClose(Workbook Wb, ref bool Cancel)
        {
            // A ref parameter cannot be captured by a lambda, so the decision is kept in a local
            // and copied to Cancel after HandleException returns.
            bool cancel = false;
            HandleException(
                () =>
                {
                    string fullName = Wb.FullName;
                    Logger.WriteVerbose(
                        $"Workbook before close has started for {fullName}");

                    var workbookClient = new WorkbookClient(Wb, this.applicationViewModel.ApplicationClient);
                    // Captured before SuppressFormatting runs, so a workbook that was clean
                    // beforehand can be marked clean again afterwards; one already dirty keeps its
                    // flag.
                    bool isDirty = workbookClient.IsDirty;
                    // When the view model refuses the close, the handler returns at once:
                    // formatting is left untouched and only the cancel flag is set.
                    if (!this.applicationViewModel.CanCloseWorkbook(workbookClient))
                    {
                        cancel = true;
                        return;
                    }

                    this.applicationViewModel.ReportHighlightViewModel.SuppressFormatting(workbookClient);
                    if (!isDirty)
                    {
                        workbookClient.ClearDirtyFlag();
                    }

                    Logger.WriteVerbose(
                        $"Workbook before close has ended for {fullName}");
                });

            // Cancel is only ever set to true, never reset, so a cancel set by another subscriber
            // survives; if the body threw before setting the local, the close goes ahead.
            if (cancel)
            {
                Cancel = true;
            }
        }

        private void WorkbookAfterClose(object sender, WorkbookAfterCloseEventArgs e)
        {
            HandleException(
                () =>
                {
                    Logger.WriteVerbose(
                        $"Workbook after close has started for document {e.DocumentId}");
                    // All teardown is skipped when logged out, including removal of the identity
                    // from the WorkbookClient cache.
                    if (this.applicationViewModel.ApplicationSession.IsLoggedIn)
                    {
                        // In-progress refresh and show-details work for this workbook is cancelled
                        // first, before the client, stored document, dialogs and data session are
                        // torn down.
                        this.applicationViewModel.RefreshRunner.CancelRefreshIfInProgress(e.WorkbookIdentity);
                        this.applicationViewModel.ShowDetailService.CancelShowDetailsIfInProgress(e.WorkbookIdentity);
                        this.applicationViewModel.ApplicationClient.CleanUp(e.WorkbookIdentity);

                        this.applicationViewModel.ApplicationDataStorage.UnloadDocument(e.DocumentId);
                        this.applicationViewModel.CloseMessageList(e.WorkbookIdentity);
                        this.applicationViewModel.CloseManageGroups(e.WorkbookIdentity);
                        this.applicationViewModel.ApplicationSession.CloseDataSession(e.WorkbookIdentity);
                        // The task pane container is removed and the ribbon refreshed only for the
                        // last workbook; earlier closes leave the container in place.
                        if (e.IsLastWorkbook)
                        {
                            this.applicationViewModel.ElementsTaskPaneContainerClient.RemoveTaskPane(e.WorkbookIdentity);
                            this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateAllControls();
                        }

                        // Done last, after every step above that takes the workbook identity.
                        WorkbookClient.RemoveDocumentIdFromCache(e.WorkbookIdentity);
                    }

                    Logger.WriteVerbose(
                        $"Workbook after close has ended for document {e.DocumentId}");
                });
        }

        private void OnWorkbookActivate(Workbook wb)
        {
            HandleException(
                () =>
                {
                    string fullName = wb.FullName;
                    Logger.WriteVerbose(
                        $"Workbook activate has started for {fullName}");

                    // The timing events are keyed by the short workbook name, not the full path
                    // used in the log lines.
                    string identity = wb.Name;
                    TimingEventSource.Log.EventStarted(EventType.ActivateWorkbook, identity);

                    if (this.applicationViewModel.ApplicationSession.IsLoggedIn)
                    {
                        IWorkbookClient workbookClient = new WorkbookClient(wb, this.applicationViewModel.ApplicationClient);
                        // A task pane is added only when the workbook has a valid data session,
                        // has no pane yet and is editable, so activating the same workbook again
                        // does not add a second pane.
                        if (this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity).IsValid &&
                            !this.applicationViewModel.ElementsTaskPaneContainerClient.Exists(workbookClient.Identity) &&
                            workbookClient.IsEditable)
                        {
                            this.applicationViewModel.AddTaskPane(workbookClient);
                            this.applicationViewModel.ElementsTaskPaneContainerClient.Show(workbookClient.Identity);
                        }

                        // Each sub-step is bracketed by started and completed timing events; if a
                        // step throws, its completed event and the outer EventCompleted are not
                        // written, as HandleException takes over.
                        TimingEventSource.Log.SubEventStarted(
                            EventType.ActivateWorkbook, EventType.SetActiveWorkbook, identity);
                        this.applicationViewModel.SetActiveWorkbook(workbookClient);
                        TimingEventSource.Log.SubEventCompleted(
                            EventType.ActivateWorkbook, EventType.SetActiveWorkbook, identity);

                        TimingEventSource.Log.SubEventStarted(
                            EventType.ActivateWorkbook, EventType.UpdateLocations, identity);
                        this.UpdateLocations(workbookClient);
                        TimingEventSource.Log.SubEventCompleted(
                            EventType.ActivateWorkbook, EventType.UpdateLocations, identity);

                        TimingEventSource.Log.SubEventStarted(
                            EventType.ActivateWorkbook, EventType.InvalidateWorkbook, identity);
                        this.applicationViewModel.ReportHighlightViewModel.InvalidateWorkbook(workbookClient);
                        TimingEventSource.Log.SubEventCompleted(
                            EventType.ActivateWorkbook, EventType.InvalidateWorkbook, identity);
                    }

                    TimingEventSource.Log.EventCompleted(EventType.ActivateWorkbook, identity);
                    Logger.WriteVerbose(
                        $"Workbook activate has ended for {fullName}");
                });
        }

        /// <summary>
        /// Does nothing when the session has no document for the workbook's document id, or when
        /// the active sheet is missing or is not a reporting sheet.
        /// </summary>
        private void UpdateLocations(IWorkbookClient workbookClient)
        {
            var documentManager = this.applicationViewModel.ApplicationSession.DocumentManager;
            var document = documentManager.GetDocument(workbookClient.GetDocumentId());
            if (document != null)
            {
                IWorksheetClient worksheetClient = workbookClient.GetActiveWorksheetClient();
                if (worksheetClient != null && worksheetClient.IsReportingSheet)
                {
                    // The sheet is looked up in the document by the active sheet's id, and the
                    // locations are updated against the workbook's full name.
                    var sheet = document.GetSheet(worksheetClient.GetSheetId());
                    var updateLocationsService =
                        new UpdateLocationsService(workbookClient.LocationManager, documentManager, document);
                    updateLocationsService.Update(workbookClient.FullName, sheet, true);
                }
            }
        }

        private void OnSheetActivate(object Sh)
        {
            HandleException(
                () =>
                {
                    // Sh may be something other than a worksheet, such as a chart sheet; then the
                    // name is null and the log lines show an empty name.
                    string worksheetName = (Sh as Microsoft.Office.Interop.Excel._Worksheet)?.Name;
                    Logger.WriteVerbose(
                        $"Sheet activate has started for {worksheetName}");

                    // Sheet timing events use an empty identity, unlike workbook activation which
                    // uses the workbook name.
                    TimingEventSource.Log.EventStarted(EventType.ActivateSheet, string.Empty);
                    // Runs for every sheet activation, before the worksheet check below.
                    this.applicationViewModel.SetActiveSheet(true);
                    TimingEventSource.Log.SubEventStarted(
                        EventType.ActivateSheet, EventType.UpdateLocations, string.Empty);
                    if (Sh is Microsoft.Office.Interop.Excel.Worksheet worksheet)
                    {
                        // A worksheet's Parent is its workbook; locations are updated only when
                        // that cast succeeds.
                        if (worksheet.Parent is Microsoft.Office.Interop.Excel.Workbook workbook)
                        {
                            this.UpdateLocations(new WorkbookClient(workbook, this.applicationViewModel.ApplicationClient));
                        }
                    }

                    TimingEventSource.Log.SubEventCompleted(
                        EventType.ActivateSheet, EventType.UpdateLocations, string.Empty);
                    TimingEventSource.Log.EventCompleted(EventType.ActivateSheet, string.Empty);
                    Logger.WriteVerbose(
                        $"Sheet activate has ended for {worksheetName}");
                });
        }

        private void OnSheetSelectionChange(object Sh, Range Target)
        {
            HandleException(
                () =>
                {
                    string worksheetName = (Sh as Microsoft.Office.Interop.Excel._Worksheet)?.Name;
                    Logger.WriteVerbose(
                        $"Sheet selection change has started for {worksheetName}");

                    TimingEventSource.Log.EventStarted(EventType.SheetSelectionChange, string.Empty);
                    // Each selection change re-evaluates the ribbon buttons that depend on the
                    // selection, then reloads the selection definition; none of this is gated on
                    // login.
                    this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateSelectionRefreshButton();
                    this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateSelectedSheetsRefreshButtons();
                    this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateLabelApplyButton();
                    this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateLabelSuppressionButton();
                    this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateSelectionPropertiesButton();
                    this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateCellExplorerButton();
                    this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateViewByButton();
                    this.applicationViewModel.ApplicationClient.RibbonClient.InvalidatePasteButton();
                    this.applicationViewModel.ReloadSelectionDefinition();
                    TimingEventSource.Log.EventCompleted(EventType.SheetSelectionChange, string.Empty);
                    Logger.WriteVerbose(
                        $"Sheet selection change has ended for {worksheetName}");
                });
        }

        private void OnWindowActivate(Microsoft.Office.Interop.Excel.Workbook Wb, Microsoft.Office.Interop.Excel.Window Wn)
        {
            HandleException(
                () =>
                {
                    string fullName = Wb.FullName;
                    Logger.WriteVerbose(
                        $"Window activate has started for book {fullName}");
                    // Every later application message box gets the activated Excel window as its
                    // owner, built from the window's Hwnd turned into an IntPtr.
                    ApplicationMessageBox.DefaultOwner = new Win32Window(new IntPtr(Wn.Hwnd));
                    Logger.WriteVerbose(
                        $"Window activate has ended for book {fullName}");
                });
        }

        private void OnWorkbookBeforeSave(Microsoft.Office.Interop.Excel.Workbook Wb, bool SaveAsUI, ref bool Cancel)
        {
            HandleException(
                () =>
                {
                    string fullName = Wb.FullName;
                    Logger.WriteVerbose(
                        $"Workbook before save has started for {fullName}");
                    // When logged out nothing is stored and the ending log line is not written,
                    // since it sits inside this branch.
                    if (this.applicationViewModel.ApplicationSession.IsLoggedIn)
                    {
                        var workbookClient = new WorkbookClient(Wb, this.applicationViewModel.ApplicationClient);
                        // Formatting is suppressed before the document is stored and the workbook
                        // saved; OnWorkbookAfterSave resumes it.
                        this.applicationViewModel.ReportHighlightViewModel.SuppressFormatting(workbookClient);
                        // SaveAsUI is passed through to storage as given by Excel.
                        this.applicationViewModel.ApplicationDataStorage.StoreDocument(workbookClient, SaveAsUI);
                        this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateAllControls();
                        this.applicationViewModel.OnWorkbookBeforeSave(workbookClient);
                        Logger.WriteVerbose(
                            $"Workbook before save has ended for {fullName}");
                    }
                });
        }

        private void OnWorkbookAfterSave(Microsoft.Office.Interop.Excel.Workbook Wb, bool Success)
        {
            HandleException(
                () =>
                {
                    // Unlike before-save, this runs whether or not the session is logged in.
                    string fullName = Wb.FullName;
                    Logger.WriteVerbose(
                        $"Workbook after save has started for {fullName}");
                    var workbookClient = new WorkbookClient(Wb, this.applicationViewModel.ApplicationClient);
                    // Formatting is resumed whether or not the save succeeded, balancing the
                    // suppression in OnWorkbookBeforeSave.
                    this.applicationViewModel.ReportHighlightViewModel.ResumeFormatting(workbookClient);
                    this.applicationViewModel.OnWorkbookAfterSave(workbookClient);
                    // The dirty flag is cleared after formatting has been resumed, so a successful
                    // save leaves the workbook clean.
                    if (Success)
                    {
                        workbookClient.ClearDirtyFlag();
                    }
                    Logger.WriteVerbose(
                        $"Workbook after save has ended for {fullName}");
                });
        }

        private void OnWorkbookOpen(Microsoft.Office.Interop.Excel.Workbook Wb)
        {
            HandleException(
                () =>
                {
                    string fullName = Wb.FullName;
                    Logger.WriteVerbose(
                        $"Workbook open has started for {fullName}");
                    if (this.applicationViewModel.ApplicationSession.IsLoggedIn)
                    {
                        IWorkbookClient workbookClient = new WorkbookClient(Wb, this.applicationViewModel.ApplicationClient);
                        // An opened workbook's document is loaded only for a logged-in session;
                        // otherwise only the log lines are written.
                        this.applicationViewModel.LoadDocument(workbookClient);
                        this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateAllControls();
                    }
                    Logger.WriteVerbose(
                        $"Workbook open has ended for {fullName}");
                });
        }


        private void WorkbookEditableStateChanged(object sender, WorkbookEditableStateChangedEventArgs e)
        {
            HandleException(
                 () =>
                 {
                     string fullName = e.WorkbookClient.FullName;
                     Logger.WriteVerbose(
                        $"Workbook editable state change has started for {fullName}");
                     // When logged out the handler returns early: nothing is loaded or unloaded,
                     // the ribbon is not refreshed and no ending log line is written.
                     if (!this.applicationViewModel.ApplicationSession.IsLoggedIn)
                     {
                         return;
                     }

                     // Becoming editable loads the document and shows the task pane, adding it
                     // first if missing, but only with a valid data session; becoming read-only
                     // unloads the document and removes the pane.
                     if (e.WorkbookClient.IsEditable)
                     {
                         if (this.applicationViewModel.ApplicationSession
                             .GetDataSession(e.WorkbookClient.Identity).IsValid)
                         {
                             this.applicationViewModel.LoadDocument(e.WorkbookClient);
                             if (!this.applicationViewModel.ElementsTaskPaneContainerClient.Exists(e.WorkbookClient.Identity))
                             {
                                 this.applicationViewModel.AddTaskPane(e.WorkbookClient);
                             }

                             this.applicationViewModel.ElementsTaskPaneContainerClient.Show(e.WorkbookClient.Identity);
                         }
                     }
                     else
                     {
                         this.applicationViewModel.ApplicationDataStorage.UnloadDocument(e.WorkbookClient.GetDocumentId());
                         this.applicationViewModel.ElementsTaskPaneContainerClient.RemoveTaskPane(e.WorkbookClient.Identity);
                     }

                     // The ribbon is refreshed on both paths, including when an editable workbook
                     // had no valid data session.
                     this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateAllControls();
                     Logger.WriteVerbose(
                        $"Workbook editable state change has ended for {fullName}");
                 });
        }

        private void WorkbookProtectStructureChanged(object sender, EventArgs e)
        {
            HandleException(
                () =>
                {
                    // The event arguments carry no workbook, so the log lines name none and the
                    // only action is a ribbon refresh.
                    Logger.WriteVerbose(
                        $"Workbook protected structure change has started.");
                    if (!this.applicationViewModel.ApplicationSession.IsLoggedIn)
                    {
                        return;
                    }

                    this.applicationViewModel.ApplicationClient.RibbonClient.InvalidateAllControls();
                    Logger.WriteVerbose(
                        $"Workbook protected structure change has ended.");
                });
        }

        /// <summary>
        /// Runs the action and logs any exception at Error level with the full exception text on a
        /// new line; exceptions that IsCriticalException marks are rethrown with their original
        /// stack, all others are swallowed so the handler returns normally.
        /// </summary>
        private static void HandleException(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                Logger.Write(LogLevel.Error, "Unhandled exception: {0}{1}", Environment.NewLine, e);
                if (e.IsCriticalException())
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Copy and cut call the view model directly, without HandleException, so an exception here
        /// reaches the keyboard events source; the returned bool is passed back to it.
        /// </summary>
        private bool OnCopy()
        {
            return this.applicationViewModel.RibbonViewModel.CopyReportDefinition(false);
        }

        private bool OnCut()
        {
            // Cut differs from copy only by passing true to CopyReportDefinition.
            return this.applicationViewModel.RibbonViewModel.CopyReportDefinition(true);
        }

        /// <summary>
        /// Leaves the key to Excel when no report definition can be pasted (as the ribbon's Paste
        /// button is then disabled); otherwise returns true, even when the paste threw and the
        /// exception was logged and swallowed.
        /// </summary>
        private bool OnPaste()
        {
            // Checked outside HandleException, so an exception from this check is not caught here.
            if (!this.applicationViewModel.RibbonViewModel.CanPasteReportDefinition())
            {
                return false;
            }

            HandleException(
                () =>
                {
                    this.applicationViewModel.RibbonViewModel.PasteReportDefinition();
                });

            return true;
        }
    }
}
