// Stand-in for the Excel application (Microsoft.Office.Interop.Excel), continued: the events of
// workbooks and their windows (created, activated, deactivated, closing, opened, saving). Excel is a
// host program and cannot run here; the in-memory model raises the events of its own actions
// (adding, activating and closing workbooks); it opens and saves no files, so it raises no
// WorkbookOpen, WorkbookBeforeSave or WorkbookAfterSave.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Application"/>, continued.
    /// </summary>
    public partial class ApplicationClass
    {
        /// <inheritdoc />
        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;

        /// <inheritdoc />
        public event AppEvents_NewWorkbookEventHandler NewWorkbook;

        /// <inheritdoc />
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;

        /// <inheritdoc />
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

        /// <inheritdoc />
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;

        /// <inheritdoc />
        public event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;

        /// <inheritdoc />
        public event AppEvents_WindowActivateEventHandler WindowActivate;

        /// <summary>
        /// Makes a workbook the active one, as activating its window does: the workbook that was
        /// active is deactivated, then the workbook and its window are activated.
        /// </summary>
        internal void ActivateWorkbook(WorkbookClass workbook)
        {
            WorkbookClass previous = this.ActiveWorkbookClass;
            if (previous == workbook)
            {
                return;
            }

            this.ActiveWorkbookClass = workbook;
            if (this.EnableEvents && previous != null)
            {
                this.WorkbookDeactivate?.Invoke(previous);
            }

            if (workbook != null)
            {
                this.OnWorkbookActivate(workbook);
                if (this.EnableEvents)
                {
                    this.WindowActivate?.Invoke(workbook, workbook.Windows[1]);
                }
            }
        }

        /// <summary>
        /// Raises NewWorkbook when events are enabled.
        /// </summary>
        internal void OnNewWorkbook(WorkbookClass workbook)
        {
            if (this.EnableEvents)
            {
                this.NewWorkbook?.Invoke(workbook);
            }
        }

        /// <summary>
        /// Raises WorkbookBeforeClose when events are enabled and tells whether a handler kept the
        /// workbook open.
        /// </summary>
        internal bool OnWorkbookBeforeClose(WorkbookClass workbook)
        {
            bool cancel = false;
            if (this.EnableEvents)
            {
                this.WorkbookBeforeClose?.Invoke(workbook, ref cancel);
            }

            return cancel;
        }
    }
}
