// Stand-in for the defined-name collection of the paid spreadsheet library Aspose.Cells, which is
// never used here: the defined names read from the workbook file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Cells
{
    /// <summary>
    /// The defined names of a workbook.
    /// </summary>
    public class NameCollection : IEnumerable
    {
        private readonly List<Name> names;

        internal NameCollection(List<Name> names)
        {
            this.names = names;
        }

        /// <summary>
        /// Gets a defined name by its text; names are compared ignoring case, as in Excel.
        /// </summary>
        /// <param name="text">The name; a name local to a sheet is written "Sheet!Name".</param>
        /// <returns>The name, or <c>null</c> when there is none.</returns>
        public Name this[string text] => this.names.FirstOrDefault(n => string.Equals(n.Text, text, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Returns an enumerator over the names.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator GetEnumerator()
        {
            return this.names.GetEnumerator();
        }
    }
}
