// Stand-in for the Sheets interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; SheetsClass is the
// in-memory implementation.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The sheets of a workbook.
    /// </summary>
    public interface Sheets : IEnumerable
    {
        /// <summary>
        /// Gets the number of sheets.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets a sheet by its one-based index or by its name.
        /// </summary>
        /// <param name="Index">The one-based index, or the name.</param>
        /// <returns>The sheet.</returns>
        dynamic this[object Index] { get; }

        /// <summary>
        /// Adds a worksheet, which becomes the active sheet.
        /// </summary>
        /// <param name="Before">The sheet before which the new sheet is placed.</param>
        /// <param name="After">The sheet after which the new sheet is placed; by default the new sheet comes before the active sheet.</param>
        /// <param name="Count">Not used by the stand-in: one sheet is added.</param>
        /// <param name="Type">Not used by the stand-in: a worksheet is added.</param>
        /// <returns>The new worksheet.</returns>
        dynamic Add([Optional] object Before, [Optional] object After, [Optional] object Count, [Optional] object Type);
    

        /// <summary>
        /// Copies the sheets before or after a sheet, or into a new workbook when neither is given.
        /// </summary>
        void Copy([Optional] object Before, [Optional] object After);

        /// <summary>
        /// Moves the sheets before or after a sheet, or into a new workbook when neither is given.
        /// </summary>
        void Move([Optional] object Before, [Optional] object After);
    }
}
