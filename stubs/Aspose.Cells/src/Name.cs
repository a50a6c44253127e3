// Stand-in for a defined name of the paid spreadsheet library Aspose.Cells, which is never used
// here: a defined name read from the workbook file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Cells
{
    /// <summary>
    /// A defined name.
    /// </summary>
    public class Name
    {
        private readonly Worksheet localSheet;
        private readonly List<Worksheet> worksheets;

        internal Name(string text, string refersTo, bool isVisible, Worksheet localSheet, List<Worksheet> worksheets)
        {
            this.Text = text;
            this.RefersTo = refersTo;
            this.IsVisible = isVisible;
            this.localSheet = localSheet;
            this.worksheets = worksheets;
        }

        /// <summary>
        /// Gets the name; a name local to a sheet is written "Sheet!Name".
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Gets the formula the name refers to, starting with '='.
        /// </summary>
        public string RefersTo { get; }

        /// <summary>
        /// Gets a value indicating whether the name is visible.
        /// </summary>
        public bool IsVisible { get; }

        /// <summary>
        /// Gets the range the name refers to.
        /// </summary>
        /// <returns>The range, or <c>null</c> when the name refers to no single range of a sheet of the workbook.</returns>
        public Range GetRange()
        {
            string formula = this.RefersTo.TrimStart('=');
            if (!CellReference.TryParse(formula, out string sheetName, out CellArea area))
            {
                return null;
            }

            Worksheet sheet = sheetName == null ? this.localSheet : this.worksheets.FirstOrDefault(w => string.Equals(w.Name, sheetName, StringComparison.OrdinalIgnoreCase));
            return sheet == null ? null : new Range(sheet, area, this.Text);
        }
    }
}
