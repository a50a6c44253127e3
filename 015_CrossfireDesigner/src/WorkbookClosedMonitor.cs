using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using Microsoft.Office.Interop.Excel;

namespace CrossfireDesigner
{
    /// <summary>
    /// Raises <see cref="WorkbookAfterClose"/> once a workbook is really gone: Excel tells only
    /// that a workbook is about to close (and another handler may still cancel that), so the
    /// workbook's identity and document id are noted before the close and the workbooks are looked
    /// at again on the next workbook event.
    /// </summary>
    public sealed class WorkbookClosedMonitor : IDisposable
    {
        private readonly Application application;
        private readonly ISpreadsheetApplicationClient applicationClient;
        /// <summary>
        /// Keyed by the workbook object. An entry is added on each before-close and stays until a
        /// later workbook event finds the workbook gone, so a close that another handler cancelled
        /// stays noted while the workbook is still open.
        /// </summary>
        private readonly Dictionary<Workbook, WorkbookAfterCloseEventArgs> closingWorkbooks = new Dictionary<Workbook, WorkbookAfterCloseEventArgs>();

        public WorkbookClosedMonitor(Application application, ISpreadsheetApplicationClient applicationClient)
        {
            this.application = Throw.IfNull(application, nameof(application));
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));

            var events = (AppEvents_Event)this.application;
            events.WorkbookBeforeClose += this.OnWorkbookBeforeClose;
            events.WorkbookDeactivate += this.OnWorkbookEvent;
            events.WorkbookActivate += this.OnWorkbookEvent;
            events.NewWorkbook += this.OnWorkbookEvent;
            events.WorkbookOpen += this.OnWorkbookEvent;
        }

        public event EventHandler<WorkbookAfterCloseEventArgs> WorkbookAfterClose;

        public void Dispose()
        {
            var events = (AppEvents_Event)this.application;
            events.WorkbookBeforeClose -= this.OnWorkbookBeforeClose;
            events.WorkbookDeactivate -= this.OnWorkbookEvent;
            events.WorkbookActivate -= this.OnWorkbookEvent;
            events.NewWorkbook -= this.OnWorkbookEvent;
            events.WorkbookOpen -= this.OnWorkbookEvent;
            this.closingWorkbooks.Clear();
        }

        private void OnWorkbookBeforeClose(Workbook Wb, ref bool Cancel)
        {
            var workbookClient = new WorkbookClient(Wb, this.applicationClient);
            // Identity and document id are read now, while the workbook is still open. The indexer
            // replaces the entry, so closing the same workbook again after a cancelled close does
            // not throw.
            this.closingWorkbooks[Wb] = new WorkbookAfterCloseEventArgs(workbookClient.Identity, workbookClient.GetDocumentId(), false);
        }

        private void OnWorkbookEvent(Workbook Wb)
        {
            // Nothing is pending, so the open workbooks are not listed on every activation.
            if (this.closingWorkbooks.Count == 0)
            {
                return;
            }

            List<Workbook> openWorkbooks = this.application.Workbooks.Cast<Workbook>().ToList();
            // The keys are copied first because entries are removed inside the loop.
            foreach (Workbook closed in this.closingWorkbooks.Keys.Where(w => !openWorkbooks.Contains(w)).ToList())
            {
                WorkbookAfterCloseEventArgs noted = this.closingWorkbooks[closed];
                this.closingWorkbooks.Remove(closed);
                // The last argument is true only when no workbook is left open after this close.
                this.WorkbookAfterClose?.Invoke(this, new WorkbookAfterCloseEventArgs(noted.WorkbookIdentity, noted.DocumentId, openWorkbooks.Count == 0));
            }
        }
    }
}
