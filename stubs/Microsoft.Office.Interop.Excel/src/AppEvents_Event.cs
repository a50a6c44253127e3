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
    }
}
