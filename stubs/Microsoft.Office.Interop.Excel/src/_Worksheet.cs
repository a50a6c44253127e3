// Stand-in for the _Worksheet interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; WorksheetClass is
// the in-memory implementation. Only the members the code calls are declared.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A worksheet.
    /// </summary>
    public interface _Worksheet
    {
        /// <summary>
        /// Gets the application.
        /// </summary>
        Application Application { get; }

        /// <summary>
        /// Gets the custom properties of the worksheet.
        /// </summary>
        CustomProperties CustomProperties { get; }

        /// <summary>
        /// Gets or sets a value indicating whether page breaks are shown.
        /// </summary>
        bool DisplayPageBreaks { get; set; }

        /// <summary>
        /// Gets a range: <c>Range[Cell1]</c> or <c>Range[Cell1, Cell2]</c>.
        /// </summary>
        IndexedProperty<Range> Range { get; }

        /// <summary>
        /// Gets a range.
        /// </summary>
        /// <param name="Cell1">An A1-style reference (areas separated by the list separator) or a range.</param>
        /// <param name="Cell2">An A1-style reference or a range; the result then spans both.</param>
        /// <returns>The range.</returns>
        Range get_Range(object Cell1, [Optional] object Cell2);

        /// <summary>
        /// Gets all rows of the worksheet; its items are rows.
        /// </summary>
        Range Rows { get; }

        /// <summary>
        /// Gets all columns of the worksheet; its items are columns.
        /// </summary>
        Range Columns { get; }

        /// <summary>
        /// Gets all cells of the worksheet; its items are cells.
        /// </summary>
        Range Cells { get; }

        /// <summary>
        /// Gets the name of the worksheet.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the defined names of the worksheet.
        /// </summary>
        Names Names { get; }

        /// <summary>
        /// Gets the workbook of the worksheet.
        /// </summary>
        dynamic Parent { get; }

        /// <summary>
        /// Gets or sets whether the worksheet is shown.
        /// </summary>
        XlSheetVisibility Visible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the outline buttons work on a protected sheet.
        /// </summary>
        bool EnableOutlining { get; set; }

        /// <summary>
        /// Protects the worksheet; the stand-in keeps only that it is protected.
        /// </summary>
        void Protect([Optional] object Password, [Optional] object DrawingObjects, [Optional] object Contents, [Optional] object Scenarios, [Optional] object UserInterfaceOnly, [Optional] object AllowFormattingCells, [Optional] object AllowFormattingColumns, [Optional] object AllowFormattingRows, [Optional] object AllowInsertingColumns, [Optional] object AllowInsertingRows, [Optional] object AllowInsertingHyperlinks, [Optional] object AllowDeletingColumns, [Optional] object AllowDeletingRows, [Optional] object AllowSorting, [Optional] object AllowFiltering, [Optional] object AllowUsingPivotTables);

        /// <summary>
        /// Removes the protection of the worksheet.
        /// </summary>
        /// <param name="Password">Not used by the stand-in.</param>
        void Unprotect([Optional] object Password);

        /// <summary>
        /// Selects the worksheet, which becomes the active sheet.
        /// </summary>
        /// <param name="Replace">Not used by the stand-in.</param>
        void Select([Optional] object Replace);

        /// <summary>
        /// Makes the worksheet the active sheet.
        /// </summary>
        void Activate();

        /// <summary>
        /// Deletes the worksheet from its workbook.
        /// </summary>
        void Delete();
    

        /// <summary>
        /// Gets the number of the sheet in its workbook, from 1.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Gets the block from the first to the last cell that holds something.
        /// </summary>
        Range UsedRange { get; }

        /// <summary>
        /// Gets a value indicating whether the contents are protected.
        /// </summary>
        bool ProtectContents { get; }

        /// <summary>
        /// Gets the autofilter of the worksheet, or <c>null</c> when it has none.
        /// </summary>
        AutoFilter AutoFilter { get; }

        /// <summary>
        /// Evaluates a formula on the worksheet; an error gives its error code (an <see cref="int"/>).
        /// </summary>
        dynamic Evaluate(object Name);
    }
}
