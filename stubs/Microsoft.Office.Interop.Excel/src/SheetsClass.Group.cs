// Stand-in for the sheet collection of an Excel workbook (Microsoft.Office.Interop.Excel),
// continued: groups of sheets, and copying and moving them. Excel is a host program and cannot run
// here; a copy is a new in-memory sheet with the cells, formats, layout and custom properties of its
// source.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Sheets"/>, continued.
    /// </summary>
    public partial class SheetsClass
    {
        /// <summary>
        /// Whether this is a group of sheets (a selection) rather than the sheets of the workbook.
        /// </summary>
        private readonly bool isGroup;

        internal SheetsClass(WorkbookClass workbook, List<WorksheetClass> worksheets, bool isGroup)
            : this(workbook, worksheets)
        {
            this.isGroup = isGroup;
        }

        /// <inheritdoc />
        public void Copy(object Before = null, object After = null)
        {
            this.Place(Before, After, copy: true);
        }

        /// <inheritdoc />
        public void Move(object Before = null, object After = null)
        {
            this.Place(Before, After, copy: false);
        }

        /// <summary>
        /// Copies or moves the sheets, in their order, before or after a sheet, or into a new
        /// workbook; the first of them becomes the active sheet.
        /// </summary>
        private void Place(object before, object after, bool copy)
        {
            List<WorksheetClass> sources = this.worksheets.ToList();
            WorkbookClass target;
            int index;
            bool newWorkbook = false;
            if (before is WorksheetClass beforeSheet)
            {
                target = (WorkbookClass)beforeSheet.Parent;
                index = target.WorksheetList.IndexOf(beforeSheet);
            }
            else if (after is WorksheetClass afterSheet)
            {
                target = (WorkbookClass)afterSheet.Parent;
                index = target.WorksheetList.IndexOf(afterSheet) + 1;
            }
            else
            {
                target = (WorkbookClass)this.workbook.ApplicationClass.Workbooks.Add();
                index = 0;
                newWorkbook = true;
            }

            if (!copy && target == this.workbook)
            {
                // Moving within the workbook reorders its sheets.
                List<WorksheetClass> sheets = target.WorksheetList;
                int anchor = index;
                foreach (WorksheetClass sheet in sources)
                {
                    if (sheets.IndexOf(sheet) < index)
                    {
                        anchor--;
                    }
                }

                sheets.RemoveAll(sources.Contains);
                sheets.InsertRange(Math.Max(0, Math.Min(anchor, sheets.Count)), sources);
                sources[0].Activate();
                return;
            }

            if (!copy && this.workbook.WorksheetList.Count == sources.Count)
            {
                // A workbook keeps at least one sheet.
                throw new COMException("Exception from HRESULT: 0x800A03EC", A1Reference.GenericError);
            }

            var placed = new List<WorksheetClass>();
            foreach (WorksheetClass source in sources)
            {
                placed.Add(source.CopyTo(target, UniqueName(target, source.Name)));
            }

            target.WorksheetList.InsertRange(index, placed);
            if (newWorkbook)
            {
                // The new workbook holds just the placed sheets.
                target.WorksheetList.RemoveAll(s => !placed.Contains(s));
            }

            if (!copy)
            {
                foreach (WorksheetClass source in sources)
                {
                    this.workbook.WorksheetList.Remove(source);
                    if (this.workbook.ActiveSheet == source)
                    {
                        this.workbook.ActiveSheet = this.workbook.WorksheetList[0];
                    }
                }
            }

            placed[0].Activate();
        }

        /// <summary>
        /// Gets the name of a copy: its source's name, or, when the workbook has a sheet of that
        /// name, the name followed by the first free number in brackets, as Excel names copies.
        /// </summary>
        private static string UniqueName(WorkbookClass workbook, string name)
        {
            bool IsTaken(string candidate) => workbook.WorksheetList.Any(w => string.Equals(w.Name, candidate, StringComparison.OrdinalIgnoreCase));
            if (!IsTaken(name))
            {
                return name;
            }

            int number = 2;
            while (IsTaken(name + " (" + number.ToString(CultureInfo.InvariantCulture) + ")"))
            {
                number++;
            }

            return name + " (" + number.ToString(CultureInfo.InvariantCulture) + ")";
        }
    }
}
