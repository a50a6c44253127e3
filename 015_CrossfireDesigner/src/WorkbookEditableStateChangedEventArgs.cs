using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace CrossfireDesigner
{
    /// <summary>
    /// Tells which workbook has become editable or read-only; its client gives the new state.
    /// </summary>
    public sealed class WorkbookEditableStateChangedEventArgs : EventArgs
    {
        public WorkbookEditableStateChangedEventArgs(IWorkbookClient workbookClient)
        {
            this.WorkbookClient = workbookClient;
        }

        public IWorkbookClient WorkbookClient { get; }
    }
}
