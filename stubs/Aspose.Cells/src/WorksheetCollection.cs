// Stand-in for the worksheet collection of the paid spreadsheet library Aspose.Cells, which is
// never used here: the sheets of a workbook, in workbook order, and its defined names.
using System.Collections;
using System.Collections.Generic;

namespace Aspose.Cells
{
    /// <summary>
    /// The worksheets of a workbook.
    /// </summary>
    public class WorksheetCollection : IEnumerable
    {
        private readonly List<Worksheet> worksheets;

        internal WorksheetCollection(List<Worksheet> worksheets, NameCollection names)
        {
            this.worksheets = worksheets;
            this.Names = names;
        }

        /// <summary>
        /// Gets the defined names of the workbook.
        /// </summary>
        public NameCollection Names { get; }

        /// <summary>
        /// Gets the range a defined name refers to.
        /// </summary>
        /// <param name="rangeName">The name; a name local to a sheet is written "Sheet!Name".</param>
        /// <returns>The range, or <c>null</c> when there is no such name or it refers to no single range.</returns>
        public Range GetRangeByName(string rangeName)
        {
            return this.Names[rangeName]?.GetRange();
        }

        /// <summary>
        /// Returns an enumerator over the worksheets.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator GetEnumerator()
        {
            return this.worksheets.GetEnumerator();
        }
    }
}
