// Stand-in for the workbook collection of Excel (Microsoft.Office.Interop.Excel). Excel is a host
// program and cannot run here; this class keeps the open workbooks in memory.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Workbooks"/>.
    /// </summary>
    public partial class WorkbooksClass : Workbooks
    {
        private readonly ApplicationClass application;

        private readonly List<WorkbookClass> workbooks = new List<WorkbookClass>();

        /// <summary>
        /// The number of workbooks created so far; it names the next one.
        /// </summary>
        private int created;

        internal WorkbooksClass(ApplicationClass application)
        {
            this.application = application;
        }

        /// <inheritdoc />
        public Workbook Add(object Template = null)
        {
            this.created++;
            var workbook = new WorkbookClass(this.application, "Book" + this.created.ToString(CultureInfo.InvariantCulture));
            this.workbooks.Add(workbook);
            this.application.ActivateWorkbook(workbook);
            this.application.OnNewWorkbook(workbook);
            return workbook;
        }

        /// <inheritdoc />
        /// <remarks>The in-memory model reads no file: the host program that opens it loads its contents.</remarks>
        public Workbook Open(string Filename)
        {
            var workbook = new WorkbookClass(this.application, Path.GetFileName(Filename));
            this.workbooks.Add(workbook);
            this.application.ActivateWorkbook(workbook);
            return workbook;
        }

        /// <summary>
        /// Closes a workbook unless a WorkbookBeforeClose handler keeps it open; the last workbook
        /// of the list becomes active when the closed one was active.
        /// </summary>
        internal void Close(WorkbookClass workbook)
        {
            if (!this.workbooks.Contains(workbook) || this.application.OnWorkbookBeforeClose(workbook))
            {
                return;
            }

            this.workbooks.Remove(workbook);
            if (this.application.ActiveWorkbookClass == workbook)
            {
                this.application.ActivateWorkbook(this.workbooks.Count == 0 ? null : this.workbooks[this.workbooks.Count - 1]);
            }
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.workbooks.ToArray().GetEnumerator();
        }
    }
}
