// Stand-in for the _Workbook interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; WorkbookClass is
// the in-memory implementation. Only the members the code calls are declared.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A workbook.
    /// </summary>
    public interface _Workbook
    {
        /// <summary>
        /// Gets the full name of the workbook: its path when it was saved, else its name.
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// Gets the sheets of the workbook.
        /// </summary>
        Sheets Sheets { get; }

        /// <summary>
        /// Gets the windows of the workbook.
        /// </summary>
        Windows Windows { get; }

        /// <summary>
        /// Gets the custom document properties (a <c>Microsoft.Office.Core.DocumentProperties</c>),
        /// reached late-bound.
        /// </summary>
        dynamic CustomDocumentProperties { get; }

        /// <summary>
        /// Gets the name of the workbook.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the active sheet of the workbook.
        /// </summary>
        dynamic ActiveSheet { get; }

        /// <summary>
        /// Gets the worksheets of the workbook.
        /// </summary>
        Sheets Worksheets { get; }

        /// <summary>
        /// Gets a value indicating whether the structure of the workbook (its sheets) is protected.
        /// </summary>
        bool ProtectStructure { get; }

        /// <summary>
        /// Gets the custom XML parts of the workbook.
        /// </summary>
        CustomXMLParts CustomXMLParts { get; }
    

        /// <summary>
        /// Gets the application.
        /// </summary>
        Application Application { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the workbook is marked as final.
        /// </summary>
        bool Final { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the workbook has no unsaved changes.
        /// </summary>
        bool Saved { get; set; }

        /// <summary>
        /// Gets the built-in document properties.
        /// </summary>
        dynamic BuiltinDocumentProperties { get; }

        /// <summary>
        /// Makes the workbook the active workbook.
        /// </summary>
        void Activate();

        /// <summary>
        /// Closes the workbook.
        /// </summary>
        /// <param name="SaveChanges">Not used by the stand-in: it keeps workbooks in memory only.</param>
        /// <param name="Filename">Not used by the stand-in.</param>
        /// <param name="RouteWorkbook">Not used by the stand-in.</param>
        void Close([System.Runtime.InteropServices.Optional] object SaveChanges, [System.Runtime.InteropServices.Optional] object Filename, [System.Runtime.InteropServices.Optional] object RouteWorkbook);
    }
}
