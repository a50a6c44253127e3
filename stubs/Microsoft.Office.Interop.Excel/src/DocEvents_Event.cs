// Stand-in for the DocEvents_Event interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; WorksheetClass
// raises these events from its in-memory model. Only the events the code subscribes to are declared.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Occurs when cells of the worksheet are changed.
    /// </summary>
    /// <param name="Target">The changed cells.</param>
    public delegate void DocEvents_ChangeEventHandler(Range Target);

    /// <summary>
    /// Occurs when the selection of the worksheet changes.
    /// </summary>
    /// <param name="Target">The new selection.</param>
    public delegate void DocEvents_SelectionChangeEventHandler(Range Target);

    /// <summary>
    /// Occurs after the worksheet is calculated.
    /// </summary>
    public delegate void DocEvents_CalculateEventHandler();

    /// <summary>
    /// The events of a worksheet.
    /// </summary>
    public interface DocEvents_Event
    {
        /// <summary>
        /// Occurs when cells of the worksheet are changed by the user or by code.
        /// </summary>
        event DocEvents_ChangeEventHandler Change;

        /// <summary>
        /// Occurs when the selection of the worksheet changes.
        /// </summary>
        event DocEvents_SelectionChangeEventHandler SelectionChange;

        /// <summary>
        /// Occurs after the worksheet is calculated.
        /// </summary>
        event DocEvents_CalculateEventHandler Calculate;
    }
}
