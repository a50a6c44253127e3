// Stand-in for the sheet collection of an Excel workbook (Microsoft.Office.Interop.Excel). Excel is
// a host program and cannot run here; this class reads and extends the workbook's in-memory sheets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Sheets"/>.
    /// </summary>
    public partial class SheetsClass : Sheets
    {
        private readonly WorkbookClass workbook;
        private readonly List<WorksheetClass> worksheets;

        internal SheetsClass(WorkbookClass workbook, List<WorksheetClass> worksheets)
        {
            this.workbook = workbook;
            this.worksheets = worksheets;
        }

        /// <inheritdoc />
        public int Count => this.worksheets.Count;

        /// <inheritdoc />
        public dynamic this[object Index]
        {
            get
            {
                if (Index is System.Array names && !(Index is string))
                {
                    // An array of names or numbers gives the group of those sheets.
                    return new SheetsClass(this.workbook, names.Cast<object>().Select(n => (WorksheetClass)this[n]).ToList(), true);
                }

                WorksheetClass sheet = Index is string name
                    ? this.worksheets.FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase))
                    : this.worksheets.ElementAtOrDefault(Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1);

                // An unknown name or an index out of range fails as it does in Excel.
                return sheet ?? throw new COMException("Invalid index.", unchecked((int)0x8002000B));
            }
        }

        /// <inheritdoc />
        public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            int number = 1;
            while (this.worksheets.Any(w => string.Equals(w.Name, "Sheet" + number.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)))
            {
                number++;
            }

            var sheet = new WorksheetClass(this.workbook, "Sheet" + number.ToString(CultureInfo.InvariantCulture));
            int index;
            if (Before is WorksheetClass before)
            {
                index = this.worksheets.IndexOf(before);
            }
            else if (After is WorksheetClass after)
            {
                index = this.worksheets.IndexOf(after) + 1;
            }
            else
            {
                index = Math.Max(0, this.worksheets.IndexOf(this.workbook.ActiveSheet));
            }

            this.worksheets.Insert(index, sheet);
            sheet.Activate();
            return sheet;
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.worksheets.ToArray().GetEnumerator();
        }
    }
}
