// Stand-in for the Names interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; NamesClass is the
// in-memory implementation.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The defined names of a worksheet.
    /// </summary>
    public interface Names : IEnumerable
    {
        /// <summary>
        /// Gets the number of names.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Defines a name, or redefines it when it exists.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="RefersTo">The range (or A1 reference of this sheet) the name refers to.</param>
        /// <param name="Visible">Not used by the stand-in.</param>
        /// <param name="MacroType">Not used by the stand-in.</param>
        /// <param name="ShortcutKey">Not used by the stand-in.</param>
        /// <param name="Category">Not used by the stand-in.</param>
        /// <param name="NameLocal">Not used by the stand-in.</param>
        /// <param name="RefersToLocal">Not used by the stand-in.</param>
        /// <param name="CategoryLocal">Not used by the stand-in.</param>
        /// <param name="RefersToR1C1">Not used by the stand-in.</param>
        /// <param name="RefersToR1C1Local">Not used by the stand-in.</param>
        /// <returns>The name.</returns>
        Name Add([Optional] object Name, [Optional] object RefersTo, [Optional] object Visible, [Optional] object MacroType, [Optional] object ShortcutKey, [Optional] object Category, [Optional] object NameLocal, [Optional] object RefersToLocal, [Optional] object CategoryLocal, [Optional] object RefersToR1C1, [Optional] object RefersToR1C1Local);

        /// <summary>
        /// Gets a name by its one-based index or by its name.
        /// </summary>
        /// <param name="Index">The one-based index, or the name.</param>
        /// <param name="IndexLocal">Not used by the stand-in.</param>
        /// <param name="RefersTo">Not used by the stand-in.</param>
        /// <returns>The name.</returns>
        Name Item([Optional] object Index, [Optional] object IndexLocal, [Optional] object RefersTo);
    }
}
