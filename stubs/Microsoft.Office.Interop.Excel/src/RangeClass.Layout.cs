// Stand-in for an Excel range (Microsoft.Office.Interop.Excel), continued: column widths, hidden
// rows and columns, array formulas, the autofilter, outline levels, sorting, indents and filling.
// Excel is a host program and cannot run here; the settings are kept in the in-memory worksheet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Range"/>, continued.
    /// </summary>
    public partial class RangeClass
    {
        /// <summary>
        /// A cell reference in a formula: its column and row, each maybe made absolute by a '$'.
        /// </summary>
        private static readonly Regex ReferencePattern = new Regex(@"(?<![A-Za-z0-9_""])(?<columnAbsolute>\$?)(?<column>[A-Z]{1,3})(?<rowAbsolute>\$?)(?<row>[0-9]{1,7})(?![0-9A-Za-z(])", RegexOptions.CultureInvariant);

        /// <inheritdoc />
        public dynamic ColumnWidth
        {
            // Only the first column's width is read. Excel gives null when the columns of the
            // range differ in width.
            get => this.Worksheet.ColumnWidths.TryGetValue(this.Column, out double width) ? width : WorksheetClass.StandardColumnWidth;
            set
            {
                foreach (int column in this.ColumnNumbers())
                {
                    this.Worksheet.ColumnWidths[column] = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <inheritdoc />
        public dynamic Hidden
        {
            get => this.kind == RangeKind.Columns || this.Areas.All(a => a.IsWholeColumns)
                ? this.ColumnNumbers().All(c => this.Worksheet.HiddenColumns.Contains(c))
                : this.RowNumbers().All(r => this.Worksheet.HiddenRows.Contains(r));
            set
            {
                // Only whole rows or whole columns can be hidden, as in Excel.
                bool hidden = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                bool columns = this.kind == RangeKind.Columns || this.Areas.All(a => a.IsWholeColumns);
                if (!columns && !(this.kind == RangeKind.Rows || this.Areas.All(a => a.IsWholeRows)))
                {
                    throw new COMException("Exception from HRESULT: 0x800A03EC", A1Reference.GenericError);
                }

                HashSet<int> store = columns ? this.Worksheet.HiddenColumns : this.Worksheet.HiddenRows;
                foreach (int number in columns ? this.ColumnNumbers() : this.RowNumbers())
                {
                    if (hidden)
                    {
                        store.Add(number);
                    }
                    else
                    {
                        store.Remove(number);
                    }
                }
            }
        }

        /// <inheritdoc />
        public Range EntireColumn => new RangeClass(this.Worksheet, this.Areas.Select(a => new RangeArea(1, a.Column1, A1Reference.MaxRows, a.Column2)), RangeKind.Columns);

        /// <inheritdoc />
        public dynamic HasArray
        {
            get
            {
                int arrays = this.StoredCells().Count(c => c.Value.IsArray);
                long cells = this.Areas.Sum(a => (long)a.RowCount * a.ColumnCount);
                return arrays == 0 ? false : arrays == cells ? true : (object)DBNull.Value;
            }
        }

        /// <inheritdoc />
        public dynamic FormulaArray
        {
            get => this.Worksheet.GetCell(this.Row, this.Column)?.Formula ?? string.Empty;
            set
            {
                this.Formula = value;
                foreach (var cell in this.StoredCells())
                {
                    cell.Value.IsArray = cell.Value.Formula != null;
                }
            }
        }

        /// <inheritdoc />
        public dynamic OutlineLevel
        {
            get
            {
                if (this.kind == RangeKind.Columns || this.Areas.All(a => a.IsWholeColumns && !a.IsWholeRows))
                {
                    // The in-memory model groups rows only: columns are on level 1.
                    return 1d;
                }

                List<int> levels = this.RowNumbers().Select(r => this.Worksheet.OutlineLevels.TryGetValue(r, out int level) ? level : 0).Distinct().ToList();
                return levels.Count == 1 ? levels[0] + 1d : (object)DBNull.Value;
            }
        }

        /// <inheritdoc />
        public dynamic IndentLevel
        {
            get => this.ReadFormat(f => f.IndentLevel);
            set => this.WriteFormat(f => f.IndentLevel = Convert.ToInt32(value, CultureInfo.InvariantCulture));
        }

        /// <inheritdoc />
        public string get_AddressLocal(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            // The in-memory model speaks one language: the local reference is the reference.
            return this.get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);
        }

        /// <inheritdoc />
        public dynamic AutoFilter(object Field = null, object Criteria1 = null, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlAnd, object Criteria2 = null, object VisibleDropDown = null)
        {
            if (!OptionalArgument.IsGiven(Field))
            {
                // Without arguments the autofilter is switched on or off.
                this.Worksheet.AutoFilter = this.Worksheet.AutoFilter == null ? new AutoFilterClass(this) : null;
                return true;
            }

            if (this.Worksheet.AutoFilter == null)
            {
                this.Worksheet.AutoFilter = new AutoFilterClass(this);
            }

            this.Worksheet.AutoFilter.SetFilter(Convert.ToInt32(Field, CultureInfo.InvariantCulture), OptionalArgument.IsGiven(Criteria1) ? Criteria1 : null, Operator, OptionalArgument.IsGiven(Criteria2) ? Criteria2 : null);
            return true;
        }

        /// <inheritdoc />
        public dynamic Sort(object Key1 = null, XlSortOrder Order1 = XlSortOrder.xlAscending, object Key2 = null, object Type = null, XlSortOrder Order2 = XlSortOrder.xlAscending, object Key3 = null, XlSortOrder Order3 = XlSortOrder.xlAscending, XlYesNoGuess Header = XlYesNoGuess.xlNo, object OrderCustom = null, object MatchCase = null, XlSortOrientation Orientation = XlSortOrientation.xlSortRows, XlSortMethod SortMethod = XlSortMethod.xlPinYin, XlSortDataOption DataOption1 = XlSortDataOption.xlSortNormal, XlSortDataOption DataOption2 = XlSortDataOption.xlSortNormal, XlSortDataOption DataOption3 = XlSortDataOption.xlSortNormal)
        {
            if (this.Areas.Count != 1)
            {
                throw new COMException("Exception from HRESULT: 0x800A03EC", A1Reference.GenericError);
            }

            RangeArea area = this.Areas[0];
            bool byRows = Orientation == XlSortOrientation.xlSortColumns;
            var keys = new List<(int Index, bool Descending)>();
            // Only the keys, their orders, Orientation and Header are read. In this stub,
            // MatchCase, OrderCustom, SortMethod and the DataOption arguments have no effect,
            // unlike Excel, where MatchCase set to true sorts by case.
            foreach ((object key, XlSortOrder order) in new[] { (Key1, Order1), (Key2, Order2), (Key3, Order3) })
            {
                if (key is RangeClass keyRange)
                {
                    keys.Add((byRows ? keyRange.Column : keyRange.Row, order == XlSortOrder.xlDescending));
                }
            }

            // The lines (rows, or columns when sorting left to right) to sort, with their cells.
            int first = byRows ? area.Row1 : area.Column1;
            int last = byRows ? area.Row2 : area.Column2;
            // Only xlYes leaves out a header line, so xlGuess acts as xlNo here. Excel decides
            // from the data whether the first line is a header.
            if (Header == XlYesNoGuess.xlYes)
            {
                first++;
            }

            bool InArea((int Row, int Column) key) => area.Contains(key.Row, key.Column);
            int Line((int Row, int Column) key) => byRows ? key.Row : key.Column;
            int Position((int Row, int Column) key) => byRows ? key.Column : key.Row;
            (int Row, int Column) Key(int line, int position) => byRows ? (line, position) : (position, line);

            List<int> lines = this.Worksheet.CellStore.Keys.Where(InArea).Select(Line).Where(l => l >= first && l <= last).Distinct().ToList();
            List<int> ordered = lines.OrderBy(l => 0).ToList();
            foreach (var sortKey in keys.AsEnumerable().Reverse())
            {
                // Stable sorts, from the last key to the first, order by all keys; empty cells go last.
                ordered = (sortKey.Descending
                    ? ordered.OrderBy(l => this.Worksheet.GetCell(Key(l, sortKey.Index).Row, Key(l, sortKey.Index).Column) == null ? 1 : 0).ThenByDescending(l => SortValue(this.Worksheet.GetCell(Key(l, sortKey.Index).Row, Key(l, sortKey.Index).Column)), SortComparer.Instance)
                    : ordered.OrderBy(l => this.Worksheet.GetCell(Key(l, sortKey.Index).Row, Key(l, sortKey.Index).Column) == null ? 1 : 0).ThenBy(l => SortValue(this.Worksheet.GetCell(Key(l, sortKey.Index).Row, Key(l, sortKey.Index).Column)), SortComparer.Instance)).ToList();
            }

            // The lines with content take the first places in their new order; the cells and formats
            // of each line move with it.
            var cells = this.Worksheet.CellStore.Where(e => InArea(e.Key) && lines.Contains(Line(e.Key))).ToList();
            var formats = this.Worksheet.Formats.Where(e => InArea(e.Key) && lines.Contains(Line(e.Key))).ToList();
            List<int> targets = lines.OrderBy(l => l).ToList();
            var newLine = ordered.Select((line, index) => (line, target: targets[index])).ToDictionary(p => p.line, p => p.target);
            foreach (var cell in cells)
            {
                this.Worksheet.CellStore.Remove(cell.Key);
            }

            foreach (var format in formats)
            {
                this.Worksheet.Formats.Remove(format.Key);
            }

            foreach (var cell in cells)
            {
                // A formula moves as a copied one does: its relative references follow it.
                int moved = newLine[Line(cell.Key)] - Line(cell.Key);
                if (cell.Value.Formula != null && moved != 0)
                {
                    cell.Value.Formula = MoveReferences(cell.Value.Formula, byRows ? moved : 0, byRows ? 0 : moved);
                }

                this.Worksheet.CellStore[Key(newLine[Line(cell.Key)], Position(cell.Key))] = cell.Value;
            }

            foreach (var format in formats)
            {
                this.Worksheet.Formats[Key(newLine[Line(format.Key)], Position(format.Key))] = format.Value;
            }

            return true;
        }

        /// <inheritdoc />
        public dynamic FillDown()
        {
            foreach (RangeArea area in this.Areas)
            {
                for (int column = area.Column1; column <= area.Column2; column++)
                {
                    CellData source = this.Worksheet.GetCell(area.Row1, column);
                    for (int row = area.Row1 + 1; row <= area.Row2; row++)
                    {
                        // Only contents are copied down here. Excel's FillDown also copies the
                        // formats of the top row.
                        this.Worksheet.SetInput(row, column, source == null ? null : source.Formula != null ? MoveReferences(source.Formula, row - area.Row1, 0) : source.Value);
                    }
                }
            }

            return true;
        }

        /// <inheritdoc />
        public dynamic FillRight()
        {
            foreach (RangeArea area in this.Areas)
            {
                for (int row = area.Row1; row <= area.Row2; row++)
                {
                    CellData source = this.Worksheet.GetCell(row, area.Column1);
                    for (int column = area.Column1 + 1; column <= area.Column2; column++)
                    {
                        // Only contents are copied, while Excel's FillRight also copies the
                        // formats of the left column.
                        this.Worksheet.SetInput(row, column, source == null ? null : source.Formula != null ? MoveReferences(source.Formula, 0, column - area.Column1) : source.Value);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Moves the relative references of a formula by rows and columns, as copying a formula does.
        /// </summary>
        internal static string MoveReferences(string formula, int rows, int columns)
        {
            // Texts in quotes are left as they are.
            string[] parts = formula.Split('"');
            for (int i = 0; i < parts.Length; i += 2)
            {
                parts[i] = ReferencePattern.Replace(parts[i], m =>
                {
                    int column = A1Reference.ColumnNumber(m.Groups["column"].Value);
                    int row = int.Parse(m.Groups["row"].Value, CultureInfo.InvariantCulture);
                    if (m.Groups["columnAbsolute"].Value.Length == 0)
                    {
                        column += columns;
                    }

                    if (m.Groups["rowAbsolute"].Value.Length == 0)
                    {
                        row += rows;
                    }

                    // A reference moved above row 1 or left of column A is still rebuilt here from
                    // the moved numbers, whereas Excel writes #REF! in its place.
                    return m.Groups["columnAbsolute"].Value + A1Reference.ColumnName(column) + m.Groups["rowAbsolute"].Value + row.ToString(CultureInfo.InvariantCulture);
                });
            }

            return string.Join("\"", parts);
        }

        private static object SortValue(CellData cell)
        {
            return cell?.Value ?? cell?.Formula;
        }

        private IEnumerable<int> RowNumbers()
        {
            return this.Areas.SelectMany(a => Enumerable.Range(a.Row1, a.RowCount)).Distinct();
        }

        private IEnumerable<int> ColumnNumbers()
        {
            return this.Areas.SelectMany(a => Enumerable.Range(a.Column1, a.ColumnCount)).Distinct();
        }

        /// <summary>
        /// Orders values as Excel sorts them: numbers before texts, texts without case.
        /// </summary>
        private sealed class SortComparer : IComparer<object>
        {
            public static readonly SortComparer Instance = new SortComparer();

            public int Compare(object x, object y)
            {
                bool xNumber = IsNumber(x), yNumber = IsNumber(y);
                if (xNumber && yNumber)
                {
                    return Convert.ToDouble(x, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(y, CultureInfo.InvariantCulture));
                }

                if (xNumber != yNumber)
                {
                    return xNumber ? -1 : 1;
                }

                // True and false are not numbers here, so they are compared as text among the
                // texts. Excel sorts logical values after all texts.
                return string.Compare(Convert.ToString(x, CultureInfo.CurrentCulture), Convert.ToString(y, CultureInfo.CurrentCulture), StringComparison.CurrentCultureIgnoreCase);
            }

            private static bool IsNumber(object value)
            {
                return value is double || value is int || value is long || value is decimal || value is float;
            }
        }
    }
}
