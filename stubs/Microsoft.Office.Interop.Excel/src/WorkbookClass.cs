// Stand-in for an Excel workbook (Microsoft.Office.Interop.Excel). Excel is a host program and
// cannot run here; this class keeps a workbook in memory: its sheets, its window and its custom
// document properties.
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Workbook"/>.
    /// </summary>
    public partial class WorkbookClass : Workbook
    {
        private readonly List<WorksheetClass> worksheets = new List<WorksheetClass>();

        internal WorkbookClass(ApplicationClass application, string name)
        {
            this.ApplicationClass = application;
            this.Name = name;
            this.FullName = name;
            this.worksheets.Add(new WorksheetClass(this, "Sheet1"));
            this.ActiveSheet = this.worksheets[0];
            this.Sheets = new SheetsClass(this, this.worksheets);
            this.Windows = new WindowsClass(new[] { new WindowClass(this) });
            this.CustomDocumentProperties = new DocumentPropertiesClass();
            this.CustomXMLParts = new CustomXMLPartsClass(application);
        }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public string FullName { get; }

        /// <inheritdoc />
        public Sheets Sheets { get; }

        /// <inheritdoc />
        public Windows Windows { get; }

        /// <inheritdoc />
        public dynamic CustomDocumentProperties { get; }

        /// <inheritdoc />
        public Sheets Worksheets => this.Sheets;

        /// <inheritdoc />
        /// <remarks>The in-memory model does not protect workbooks.</remarks>
        public bool ProtectStructure => false;

        /// <inheritdoc />
        public CustomXMLParts CustomXMLParts { get; }

        /// <inheritdoc />
        dynamic _Workbook.ActiveSheet => this.ActiveSheet;

        /// <summary>
        /// Gets the application.
        /// </summary>
        internal ApplicationClass ApplicationClass { get; }

        /// <summary>
        /// Gets or sets the active sheet.
        /// </summary>
        internal WorksheetClass ActiveSheet { get; set; }

        /// <summary>
        /// Gets the worksheets of the workbook.
        /// </summary>
        internal List<WorksheetClass> WorksheetList => this.worksheets;
    }
}
