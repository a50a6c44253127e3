// Stand-in for the AppEvents_Event interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; ApplicationClass
// raises these events from its in-memory model. Only the events the code subscribes to are declared.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Occurs when a sheet is activated.
    /// </summary>
    /// <param name="Sh">The sheet.</param>
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);

    /// <summary>
    /// Occurs when cells of a sheet are changed by the user or by code.
    /// </summary>
    /// <param name="Sh">The sheet.</param>
    /// <param name="Target">The changed cells.</param>
    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);

    /// <summary>
    /// Occurs when the selection of a sheet changes.
    /// </summary>
    /// <param name="Sh">The sheet.</param>
    /// <param name="Target">The new selection.</param>
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);

    /// <summary>
    /// Occurs when a sheet is right-clicked, before Excel's own handling.
    /// </summary>
    /// <param name="Sh">The sheet.</param>
    /// <param name="Target">The cells under the pointer.</param>
    /// <param name="Cancel">Set to <c>true</c> to stop Excel's own handling.</param>
    public delegate void AppEvents_SheetBeforeRightClickEventHandler(object Sh, Range Target, ref bool Cancel);

    /// <summary>
    /// Occurs after a sheet is calculated.
    /// </summary>
    /// <param name="Sh">The sheet.</param>
    public delegate void AppEvents_SheetCalculateEventHandler(object Sh);

    /// <summary>
    /// Occurs when a workbook is activated.
    /// </summary>
    /// <param name="Wb">The workbook.</param>
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);

    /// <summary>
    /// Occurs when a workbook is deactivated.
    /// </summary>
    /// <param name="Wb">The workbook.</param>
    public delegate void AppEvents_WorkbookDeactivateEventHandler(Workbook Wb);

    /// <summary>
    /// Occurs when a new workbook is created.
    /// </summary>
    /// <param name="Wb">The new workbook.</param>
    public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);

    /// <summary>
    /// Occurs when a workbook is opened.
    /// </summary>
    /// <param name="Wb">The workbook.</param>
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);

    /// <summary>
    /// Occurs before a workbook closes.
    /// </summary>
    /// <param name="Wb">The workbook.</param>
    /// <param name="Cancel">Set to <c>true</c> to keep the workbook open.</param>
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);

    /// <summary>
    /// Occurs before a workbook is saved.
    /// </summary>
    /// <param name="Wb">The workbook.</param>
    /// <param name="SaveAsUI"><c>true</c> when the Save As dialog is shown.</param>
    /// <param name="Cancel">Set to <c>true</c> to stop the save.</param>
    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);

    /// <summary>
    /// Occurs after a workbook is saved.
    /// </summary>
    /// <param name="Wb">The workbook.</param>
    /// <param name="Success"><c>true</c> when the save succeeded.</param>
    public delegate void AppEvents_WorkbookAfterSaveEventHandler(Workbook Wb, bool Success);

    /// <summary>
    /// Occurs when a workbook window is activated.
    /// </summary>
    /// <param name="Wb">The workbook shown in the window.</param>
    /// <param name="Wn">The window.</param>
    public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);

    /// <summary>
    /// The events of the Excel application.
    /// </summary>
    public interface AppEvents_Event
    {
        /// <summary>
        /// Occurs when a sheet is activated.
        /// </summary>
        event AppEvents_SheetActivateEventHandler SheetActivate;

        /// <summary>
        /// Occurs when cells of a sheet are changed.
        /// </summary>
        event AppEvents_SheetChangeEventHandler SheetChange;

        /// <summary>
        /// Occurs when the selection of a sheet changes.
        /// </summary>
        event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;

        /// <summary>
        /// Occurs when a sheet is right-clicked.
        /// </summary>
        event AppEvents_SheetBeforeRightClickEventHandler SheetBeforeRightClick;

        /// <summary>
        /// Occurs after a sheet is calculated.
        /// </summary>
        event AppEvents_SheetCalculateEventHandler SheetCalculate;

        /// <summary>
        /// Occurs when a workbook is activated.
        /// </summary>
        event AppEvents_WorkbookActivateEventHandler WorkbookActivate;

        /// <summary>
        /// Occurs when a workbook is deactivated.
        /// </summary>
        event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;

        /// <summary>
        /// Occurs when a new workbook is created.
        /// </summary>
        event AppEvents_NewWorkbookEventHandler NewWorkbook;

        /// <summary>
        /// Occurs when a workbook is opened.
        /// </summary>
        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;

        /// <summary>
        /// Occurs before a workbook closes.
        /// </summary>
        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

        /// <summary>
        /// Occurs before a workbook is saved.
        /// </summary>
        event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;

        /// <summary>
        /// Occurs after a workbook is saved.
        /// </summary>
        event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;

        /// <summary>
        /// Occurs when a workbook window is activated.
        /// </summary>
        event AppEvents_WindowActivateEventHandler WindowActivate;
    }
}
