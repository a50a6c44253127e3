// Stand-in for the _Application interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; ApplicationClass
// is the in-memory implementation. Only the members the code calls are declared.
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The Excel application.
    /// </summary>
    public interface _Application
    {
        /// <summary>
        /// Gets the open workbooks.
        /// </summary>
        Workbooks Workbooks { get; }

        /// <summary>
        /// Gets the active sheet of the active workbook, or <c>null</c> when no workbook is open.
        /// </summary>
        dynamic ActiveSheet { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the screen is updated.
        /// </summary>
        bool ScreenUpdating { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether events are raised.
        /// </summary>
        bool EnableEvents { get; set; }

        /// <summary>
        /// Gets or sets the calculation mode.
        /// </summary>
        XlCalculation Calculation { get; set; }

        /// <summary>
        /// Gets a value indicating whether the application is ready to take calls.
        /// </summary>
        bool Ready { get; }

        /// <summary>
        /// Gets the command bars.
        /// </summary>
        CommandBars CommandBars { get; }

        /// <summary>
        /// Gets an international setting: <c>International[XlApplicationInternational]</c>.
        /// </summary>
        IndexedProperty<dynamic> International { get; }

        /// <summary>
        /// Gets an international setting.
        /// </summary>
        /// <param name="Index">The <see cref="XlApplicationInternational"/> setting.</param>
        /// <returns>The value of the setting.</returns>
        dynamic get_International([Optional] object Index);

        /// <summary>
        /// Returns the union of two ranges of one sheet.
        /// </summary>
        /// <param name="Arg1">The first range.</param>
        /// <param name="Arg2">The second range.</param>
        /// <returns>A range with the areas of both.</returns>
        Range Union(Range Arg1, Range Arg2);

        /// <summary>
        /// Gets the active workbook, or <c>null</c> when no workbook is open.
        /// </summary>
        Workbook ActiveWorkbook { get; }

        /// <summary>
        /// Gets the active window, or <c>null</c> when no workbook is open.
        /// </summary>
        Window ActiveWindow { get; }

        /// <summary>
        /// Gets the active protected view window, or <c>null</c> when none is active.
        /// </summary>
        ProtectedViewWindow ActiveProtectedViewWindow { get; }

        /// <summary>
        /// Gets the windows of all open workbooks.
        /// </summary>
        Windows Windows { get; }

        /// <summary>
        /// Gets the selection of the active window, or <c>null</c> when no workbook is open.
        /// </summary>
        dynamic Selection { get; }

        /// <summary>
        /// Gets the active cell: the top-left cell of the selection.
        /// </summary>
        Range ActiveCell { get; }

        /// <summary>
        /// Gets the native handle of the main window.
        /// </summary>
        int Hwnd { get; }

        /// <summary>
        /// Gets the version of Excel, such as "16.0".
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Gets or sets a value indicating whether Excel asks before deleting sheets and the like.
        /// </summary>
        bool DisplayAlerts { get; set; }

        /// <summary>
        /// Gets the worksheet functions.
        /// </summary>
        WorksheetFunction WorksheetFunction { get; }

        /// <summary>
        /// Returns the cells that all the provided ranges of one sheet share.
        /// </summary>
        /// <returns>The shared cells, or <c>null</c> when they share none.</returns>
        Range Intersect(Range Arg1, Range Arg2, [Optional] object Arg3, [Optional] object Arg4, [Optional] object Arg5, [Optional] object Arg6, [Optional] object Arg7, [Optional] object Arg8, [Optional] object Arg9, [Optional] object Arg10, [Optional] object Arg11, [Optional] object Arg12, [Optional] object Arg13, [Optional] object Arg14, [Optional] object Arg15, [Optional] object Arg16, [Optional] object Arg17, [Optional] object Arg18, [Optional] object Arg19, [Optional] object Arg20, [Optional] object Arg21, [Optional] object Arg22, [Optional] object Arg23, [Optional] object Arg24, [Optional] object Arg25, [Optional] object Arg26, [Optional] object Arg27, [Optional] object Arg28, [Optional] object Arg29, [Optional] object Arg30);

        /// <summary>
        /// Undoes the last change the user made to cells.
        /// </summary>
        void Undo();

        /// <summary>
        /// Closes Excel.
        /// </summary>
        void Quit();
    

        /// <summary>
        /// Gets or sets the mouse pointer.
        /// </summary>
        XlMousePointer Cursor { get; set; }

        /// <summary>
        /// Sets the text and the procedure of Edit > Undo; an empty procedure clears the undo list.
        /// </summary>
        void OnUndo(string Text, string Procedure);
    }
}
