// Stand-in for the Excel application (Microsoft.Office.Interop.Excel), continued: the events of
// workbooks and their windows (created, activated, deactivated, closing, opened, saving). Excel is a
// host program and cannot run here; the in-memory model raises the events of its own actions
// (adding, activating and closing workbooks); it opens and saves no files itself, so the host
// program that reads and writes a workbook's file has it raise WorkbookOpen, WorkbookBeforeSave and
// WorkbookAfterSave, as Excel raises them around its own file work.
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
        /// Raises WorkbookOpen when events are enabled, once a workbook is loaded from its file.
        /// </summary>
        public void OnWorkbookOpen(Workbook workbook)
        {
            if (this.EnableEvents)
            {
                this.WorkbookOpen?.Invoke(workbook);
            }
        }

        /// <summary>
        /// Raises WorkbookBeforeSave when events are enabled, before a workbook is written to its
        /// file, and tells whether a handler cancelled the save.
        /// </summary>
        public bool OnWorkbookBeforeSave(Workbook workbook, bool saveAsUI)
        {
            bool cancel = false;
            if (this.EnableEvents)
            {
                this.WorkbookBeforeSave?.Invoke(workbook, saveAsUI, ref cancel);
            }

            return cancel;
        }

        /// <summary>
        /// Raises WorkbookAfterSave when events are enabled, once a workbook is written to its file.
        /// </summary>
        public void OnWorkbookAfterSave(Workbook workbook, bool success)
        {
            if (this.EnableEvents)
            {
                this.WorkbookAfterSave?.Invoke(workbook, success);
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
