// Stand-in for an Excel worksheet (Microsoft.Office.Interop.Excel), continued: the place of the
// sheet in its workbook, its used range, column widths, hidden rows and columns, the autofilter,
// the moving of whole columns and the evaluation of the formulas the code asks for. Excel is a host
// program and cannot run here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Worksheet"/>, continued.
    /// </summary>
    public partial class WorksheetClass
    {
        /// <summary>
        /// The width of a column whose width was not set.
        /// </summary>
        internal const double StandardColumnWidth = 8.43d;

        /// <inheritdoc />
        public int Index => this.workbook.WorksheetList.IndexOf(this) + 1;

        /// <summary>
        /// Gets the next sheet of the workbook, or <c>null</c> for the last one.
        /// </summary>
        public dynamic Next => this.workbook.WorksheetList.ElementAtOrDefault(this.Index);

        /// <inheritdoc />
        public Range UsedRange
        {
            get
            {
                List<(int Row, int Column)> used = this.CellStore.Keys.Concat(this.Formats.Keys).ToList();
                if (used.Count == 0)
                {
                    // An empty sheet's used range is its first cell.
                    return this.Cell(1, 1);
                }

                return this.Block(used.Min(k => k.Row), used.Min(k => k.Column), used.Max(k => k.Row), used.Max(k => k.Column), RangeKind.Cells);
            }
        }

        /// <inheritdoc />
        AutoFilter _Worksheet.AutoFilter => this.AutoFilter;

        /// <summary>
        /// Gets or sets the autofilter of the sheet.
        /// </summary>
        internal AutoFilterClass AutoFilter { get; set; }

        /// <summary>
        /// Gets the widths of the columns whose width was set, by column number.
        /// </summary>
        internal Dictionary<int, double> ColumnWidths { get; } = new Dictionary<int, double>();

        /// <summary>
        /// Gets the numbers of the hidden rows.
        /// </summary>
        internal HashSet<int> HiddenRows { get; } = new HashSet<int>();

        /// <summary>
        /// Gets the numbers of the hidden columns.
        /// </summary>
        internal HashSet<int> HiddenColumns { get; } = new HashSet<int>();

        /// <inheritdoc />
        public dynamic Evaluate(object Name)
        {
            return new FormulaEvaluator(this).Evaluate(Convert.ToString(Name, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Moves the cells of the rows from the first column on right by the count (a negative
        /// count moves them left, over deleted cells): their contents and formats, and for whole
        /// columns their widths and hidden state.
        /// </summary>
        internal void ShiftColumns(int firstColumn, int count, int row1, int row2)
        {
            ShiftColumnKeys(this.CellStore, firstColumn, count, row1, row2);
            ShiftColumnKeys(this.Formats, firstColumn, count, row1, row2);
            this.MoveReferences(false, firstColumn, count, row1, row2);
            if (row1 == 1 && row2 == A1Reference.MaxRows)
            {
                var widths = this.ColumnWidths.ToList();
                this.ColumnWidths.Clear();
                foreach (var width in widths)
                {
                    int column = width.Key >= firstColumn ? width.Key + count : width.Key;
                    if (column >= 1 && column <= A1Reference.MaxColumns)
                    {
                        this.ColumnWidths[column] = width.Value;
                    }
                }

                var hidden = this.HiddenColumns.ToList();
                this.HiddenColumns.Clear();
                foreach (int column in hidden.Select(c => c >= firstColumn ? c + count : c).Where(c => c >= 1 && c <= A1Reference.MaxColumns))
                {
                    this.HiddenColumns.Add(column);
                }
            }
        }

        /// <summary>
        /// Copies this sheet, with its cells, formats, layout and custom properties, into a workbook.
        /// </summary>
        internal WorksheetClass CopyTo(WorkbookClass target, string name)
        {
            var copy = new WorksheetClass(target, name) { visibility = this.visibility, DisplayPageBreaks = this.DisplayPageBreaks, EnableOutlining = this.EnableOutlining };
            foreach (var cell in this.CellStore)
            {
                copy.CellStore[cell.Key] = cell.Value.Copy();
            }

            foreach (var format in this.Formats)
            {
                CellFormat formatCopy = format.Value.CopyFormatting();
                formatCopy.Comment = format.Value.Comment;
                formatCopy.HasValidation = format.Value.HasValidation;
                copy.Formats[format.Key] = formatCopy;
            }

            foreach (var entry in this.RowHeights)
            {
                copy.RowHeights[entry.Key] = entry.Value;
            }

            foreach (var entry in this.OutlineLevels)
            {
                copy.OutlineLevels[entry.Key] = entry.Value;
            }

            foreach (var entry in this.ColumnWidths)
            {
                copy.ColumnWidths[entry.Key] = entry.Value;
            }

            copy.HiddenRows.UnionWith(this.HiddenRows);
            copy.HiddenColumns.UnionWith(this.HiddenColumns);
            foreach (CustomProperty property in this.CustomProperties)
            {
                copy.CustomProperties.Add(property.Name, property.Value);
            }

            return copy;
        }

        private static void ShiftColumnKeys<T>(Dictionary<(int Row, int Column), T> store, int firstColumn, int count, int row1, int row2)
        {
            List<KeyValuePair<(int Row, int Column), T>> moved = store.Where(e => e.Key.Column >= firstColumn && e.Key.Row >= row1 && e.Key.Row <= row2).ToList();
            foreach (var entry in moved)
            {
                store.Remove(entry.Key);
            }

            foreach (var entry in moved)
            {
                int column = entry.Key.Column + count;
                if (column >= 1 && column <= A1Reference.MaxColumns)
                {
                    store[(entry.Key.Row, column)] = entry.Value;
                }
            }
        }
    }
}
