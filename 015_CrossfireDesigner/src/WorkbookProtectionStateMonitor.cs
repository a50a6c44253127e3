/*
 * Keeps, for each workbook, the editable and structure-protected flags it had when last looked at,
 * and raises an event when either has changed since. The constructor hooks three Excel application
 * events, and each handler hands a workbook (the activated one, or the application's active
 * workbook) to CheckState. CheckState reads both flags through a new WorkbookClient and compares
 * them with the pair stored under the client's Identity. Dispose unhooks the same three handlers
 * and forgets every stored state.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using Microsoft.Office.Interop.Excel;

namespace CrossfireDesigner
{
    /// <summary>
    /// Raises <see cref="WorkbookEditableStateChanged"/> and
    /// <see cref="WorkbookProtectStructureChanged"/> when a workbook's editable state or its
    /// structure protection differs from what it was the last time the workbook was looked at.
    /// Excel has no event for either, so the active workbook is looked at on each activation and
    /// selection change.
    /// </summary>
    public sealed class WorkbookProtectionStateMonitor : IDisposable
    {
        private readonly Application application;
        private readonly ISpreadsheetApplicationClient applicationClient;
        /// <summary>
        /// Item1 is IsEditable and Item2 is IsStructureProtected. Each check overwrites a
        /// workbook's entry, and only Dispose removes entries.
        /// </summary>
        private readonly Dictionary<Identity, Tuple<bool, bool>> knownStates = new Dictionary<Identity, Tuple<bool, bool>>();

        public WorkbookProtectionStateMonitor(Application application, ISpreadsheetApplicationClient applicationClient)
        {
            this.application = Throw.IfNull(application, nameof(application));
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));

            // The cast gives the application's event interface, where the three events are hooked.
            var events = (AppEvents_Event)this.application;
            events.WorkbookActivate += this.OnWorkbookActivate;
            events.SheetActivate += this.OnSheetActivate;
            events.SheetSelectionChange += this.OnSheetSelectionChange;
        }

        public event EventHandler<WorkbookEditableStateChangedEventArgs> WorkbookEditableStateChanged;

        public event EventHandler<EventArgs> WorkbookProtectStructureChanged;

        public void Dispose()
        {
            var events = (AppEvents_Event)this.application;
            events.WorkbookActivate -= this.OnWorkbookActivate;
            events.SheetActivate -= this.OnSheetActivate;
            events.SheetSelectionChange -= this.OnSheetSelectionChange;
            this.knownStates.Clear();
        }

        private void OnWorkbookActivate(Workbook Wb)
        {
            this.CheckState(Wb);
        }

        private void OnSheetActivate(object Sh)
        {
            // The sheet passed in is not used; the active workbook is checked instead.
            this.CheckState(this.application.ActiveWorkbook);
        }

        private void OnSheetSelectionChange(object Sh, Range Target)
        {
            // This fires on every selection change, so a new WorkbookClient is built and read each
            // time.
            this.CheckState(this.application.ActiveWorkbook);
        }

        /// <summary>
        /// The first look at a workbook only notes its state.
        /// </summary>
        private void CheckState(Workbook workbook)
        {
            if (workbook == null)
            {
                return;
            }

            var workbookClient = new WorkbookClient(workbook, this.applicationClient);
            var state = Tuple.Create(workbookClient.IsEditable, workbookClient.IsStructureProtected);
            bool known = this.knownStates.TryGetValue(workbookClient.Identity, out Tuple<bool, bool> last);
            // The new state is stored before the comparison. For example, a first look stores
            // (true, false) and returns without raising anything; a later look at (false, false)
            // raises only WorkbookEditableStateChanged.
            this.knownStates[workbookClient.Identity] = state;
            if (!known)
            {
                return;
            }

            // When both flags change in one check, the structure event is raised before the
            // editable event.
            if (last.Item2 != state.Item2)
            {
                this.WorkbookProtectStructureChanged?.Invoke(this, EventArgs.Empty);
            }

            if (last.Item1 != state.Item1)
            {
                this.WorkbookEditableStateChanged?.Invoke(this, new WorkbookEditableStateChangedEventArgs(workbookClient));
            }
        }
    }
}
