// Stand-in for a window of an Excel workbook (Microsoft.Office.Interop.Excel), continued: its
// selected cells and sheets. Excel is a host program and cannot run here.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Window"/>, continued.
    /// </summary>
    public partial class WindowClass
    {
        /// <inheritdoc />
        public Range RangeSelection => this.workbook.ActiveSheet.Selection;

        /// <inheritdoc />
        /// <remarks>The in-memory window selects one sheet at a time: the active one.</remarks>
        public Sheets SelectedSheets => new SheetsClass(this.workbook, new List<WorksheetClass> { this.workbook.ActiveSheet }, true);
    }
}
