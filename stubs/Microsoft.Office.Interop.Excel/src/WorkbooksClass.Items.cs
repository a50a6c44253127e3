// Stand-in for the workbook collection of Excel (Microsoft.Office.Interop.Excel), continued: its
// count and its items. Excel is a host program and cannot run here.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Workbooks"/>, continued.
    /// </summary>
    public partial class WorkbooksClass
    {
        /// <inheritdoc />
        public int Count => this.workbooks.Count;

        /// <inheritdoc />
        public Workbook this[object Index]
        {
            get
            {
                WorkbookClass workbook = Index is string name
                    ? this.workbooks.Find(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase))
                    : Convert.ToInt32(Index, CultureInfo.InvariantCulture) is int number && number >= 1 && number <= this.workbooks.Count ? this.workbooks[number - 1] : null;

                // An unknown name or a number out of range fails as it does in Excel.
                return workbook ?? throw new COMException("Invalid index.", unchecked((int)0x8002000B));
            }
        }
    }
}
