// Stand-in for the Workbooks interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; WorkbooksClass is
// the in-memory implementation.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The open workbooks of the application.
    /// </summary>
    public interface Workbooks : IEnumerable
    {
        /// <summary>
        /// Creates a new workbook, which becomes the active workbook.
        /// </summary>
        /// <param name="Template">Not used by the stand-in.</param>
        /// <returns>The new workbook.</returns>
        Workbook Add([Optional] object Template);

        /// <summary>
        /// Opens a workbook file, which becomes the active workbook, named after the file.
        /// </summary>
        /// <param name="Filename">The path of the file.</param>
        /// <returns>The opened workbook.</returns>
        Workbook Open(string Filename);
    

        /// <summary>
        /// Gets the number of open workbooks.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets an open workbook by its one-based number or its name.
        /// </summary>
        Workbook this[object Index] { get; }
    }
}
