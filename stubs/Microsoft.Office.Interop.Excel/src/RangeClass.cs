// Stand-in for an Excel range (Microsoft.Office.Interop.Excel). Excel is a host program and cannot
// run here; this class is a range of the in-memory worksheet model: one or more rectangular areas
// of a WorksheetClass, whose cells it reads and writes there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Range"/>.
    /// </summary>
    public partial class RangeClass : Range
    {
        /// <summary>
        /// The height of a row whose height was not set, in points.
        /// </summary>
        private const double StandardRowHeight = 15d;

        /// <summary>
        /// The most cells a format change goes through one by one; larger ranges (whole rows,
        /// columns or sheets) change only the cells that hold something or are formatted.
        /// </summary>
        private const long MaxFormattedCells = 1000000;

        private readonly RangeKind kind;

        internal RangeClass(WorksheetClass worksheet, IEnumerable<RangeArea> areas, RangeKind kind)
        {
            this.Worksheet = worksheet;
            this.Areas = areas.ToList();
            this.kind = kind;
            this.Address = new IndexedProperty<string>(
                arguments => this.get_Address(
                    IndexedProperty<string>.Argument(arguments, 0),
                    IndexedProperty<string>.Argument(arguments, 1),
                    OptionalArgument.IsGiven(IndexedProperty<string>.Argument(arguments, 2)) ? (XlReferenceStyle)arguments[2] : XlReferenceStyle.xlA1,
                    IndexedProperty<string>.Argument(arguments, 3),
                    IndexedProperty<string>.Argument(arguments, 4)));
            this.End = new IndexedProperty<Range>(arguments => this.get_End((XlDirection)IndexedProperty<Range>.Argument(arguments, 0)));
            this.Resize = new IndexedProperty<Range>(arguments => this.get_Resize(IndexedProperty<Range>.Argument(arguments, 0), IndexedProperty<Range>.Argument(arguments, 1)));
            this.Offset = new IndexedProperty<Range>(arguments => this.get_Offset(IndexedProperty<Range>.Argument(arguments, 0), IndexedProperty<Range>.Argument(arguments, 1)));
        }

        /// <inheritdoc />
        public IndexedProperty<string> Address { get; }

        /// <inheritdoc />
        public int Count
        {
            get
            {
                long count = this.Areas.Sum(a => this.kind == RangeKind.Rows ? a.RowCount : this.kind == RangeKind.Columns ? a.ColumnCount : (long)a.RowCount * a.ColumnCount);

                // As in Excel, the cells of a whole sheet are too many for Count.
                return checked((int)count);
            }
        }

        /// <inheritdoc />
        public Range Cells => new RangeClass(this.Worksheet, this.Areas, RangeKind.Cells);

        /// <inheritdoc />
        public int Row => this.Areas[0].Row1;

        /// <inheritdoc />
        public int Column => this.Areas[0].Column1;

        /// <inheritdoc />
        public IndexedProperty<Range> End { get; }

        /// <inheritdoc />
        public dynamic Value2
        {
            get => this.Read(cell => cell?.Value);
            set => this.Change(() => this.Write(value));
        }

        /// <inheritdoc />
        public dynamic Formula
        {
            // Number text comes from the current culture here. Excel's Formula gives numbers in
            // invariant English form, so in a culture with a decimal comma 1.5 shows as "1,5" here
            // but "1.5" in Excel.
            get => this.Read(cell => cell == null ? string.Empty : cell.Formula ?? ValueText(cell.Value));
            set => this.Change(() => this.Write(value));
        }

        /// <inheritdoc />
        public dynamic Value
        {
            // Value is the same as Value2 here. Excel's Value returns dates as Date and
            // currency-formatted numbers as Currency, which Value2 gives as doubles.
            get => this.Value2;
            set => this.Value2 = value;
        }

        /// <inheritdoc />
        public dynamic NumberFormat
        {
            get => this.ReadFormat(f => f.NumberFormat);
            set => this.WriteFormat(f => f.NumberFormat = value);
        }

        /// <inheritdoc />
        public dynamic Style
        {
            get => this.ReadFormat(f => f.Style);
            set => this.WriteFormat(f => f.Style = value);
        }

        /// <inheritdoc />
        public Font Font => new FontClass(this);

        /// <inheritdoc />
        public Interior Interior => new InteriorClass(this);

        /// <inheritdoc />
        public dynamic HasFormula
        {
            get
            {
                int formulas = this.StoredCells().Count(c => c.Value.Formula != null);
                long cells = this.Areas.Sum(a => (long)a.RowCount * a.ColumnCount);
                return formulas == 0 ? false : formulas == cells ? true : (object)DBNull.Value;
            }
        }

        /// <inheritdoc />
        public Range Columns => new RangeClass(this.Worksheet, this.Areas, RangeKind.Columns);

        /// <inheritdoc />
        public Range Rows => new RangeClass(this.Worksheet, this.Areas, RangeKind.Rows);

        /// <inheritdoc />
        public Range EntireRow => new RangeClass(this.Worksheet, this.Areas.Select(a => new RangeArea(a.Row1, 1, a.Row2, A1Reference.MaxColumns)), RangeKind.Rows);

        /// <inheritdoc />
        public IndexedProperty<Range> Resize { get; }

        /// <inheritdoc />
        public IndexedProperty<Range> Offset { get; }

        /// <inheritdoc />
        Worksheet Range.Worksheet => this.Worksheet;

        /// <inheritdoc />
        public Application Application => this.Worksheet.Application;

        /// <inheritdoc />
        public dynamic Parent => this.Worksheet;

        /// <inheritdoc />
        public dynamic CountLarge => this.Areas.Sum(a => this.kind == RangeKind.Rows ? a.RowCount : this.kind == RangeKind.Columns ? a.ColumnCount : (long)a.RowCount * a.ColumnCount);

        /// <inheritdoc />
        public Comment Comment => this.Worksheet.GetFormat(this.Row, this.Column)?.Comment != null ? new CommentClass(this.Worksheet, this.Row, this.Column) : null;

        /// <inheritdoc />
        Areas Range.Areas => new AreasClass(this);

        /// <inheritdoc />
        public Validation Validation => new ValidationClass(this);

        /// <inheritdoc />
        public dynamic RowHeight
        {
            // Only the first row's height is read, and a hidden row keeps its stored height. Excel
            // returns null when the rows differ in height and 0 for a hidden row.
            get => this.Worksheet.RowHeights.TryGetValue(this.Row, out double height) ? height : StandardRowHeight;
            set
            {
                foreach (int row in this.Areas.SelectMany(a => Enumerable.Range(a.Row1, a.RowCount)))
                {
                    this.Worksheet.RowHeights[row] = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <inheritdoc />
        public dynamic Height
        {
            get
            {
                RangeArea first = this.Areas[0];
                // Hidden rows count at their full height here, whereas Excel counts them as zero.
                // Only the first area is measured.
                return Enumerable.Range(first.Row1, first.RowCount).Sum(r => this.Worksheet.RowHeights.TryGetValue(r, out double height) ? height : StandardRowHeight);
            }
        }

        /// <summary>
        /// Gets the top-left cell of the range.
        /// </summary>
        internal RangeClass TopLeftCell => this.Worksheet.Cell(this.Row, this.Column);

        /// <summary>
        /// Gets the worksheet of the range.
        /// </summary>
        internal WorksheetClass Worksheet { get; }

        /// <summary>
        /// Gets the areas of the range.
        /// </summary>
        internal IReadOnlyList<RangeArea> Areas { get; private set; }

        /// <inheritdoc />
        public dynamic this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                RangeArea first = this.Areas[0];
                if (OptionalArgument.IsGiven(ColumnIndex))
                {
                    return this.Worksheet.Cell(first.Row1 + Number(RowIndex) - 1, first.Column1 + Number(ColumnIndex) - 1);
                }

                switch (this.kind)
                {
                    case RangeKind.Rows:
                        int row = first.Row1 + Number(RowIndex) - 1;
                        return new RangeClass(this.Worksheet, new[] { new RangeArea(row, first.Column1, row, first.Column2) }, RangeKind.Rows);
                    case RangeKind.Columns:
                        int column = first.Column1 + Number(RowIndex) - 1;
                        return new RangeClass(this.Worksheet, new[] { new RangeArea(first.Row1, column, first.Row2, column) }, RangeKind.Columns);
                    default:
                        // Cells are counted left to right across the first area, then down.
                        int index = Number(RowIndex) - 1;
                        return this.Worksheet.Cell(first.Row1 + (index / first.ColumnCount), first.Column1 + (index % first.ColumnCount));
                }
            }
        }

        /// <inheritdoc />
        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            bool rowAbsolute = !OptionalArgument.IsGiven(RowAbsolute) || Convert.ToBoolean(RowAbsolute, CultureInfo.InvariantCulture);
            bool columnAbsolute = !OptionalArgument.IsGiven(ColumnAbsolute) || Convert.ToBoolean(ColumnAbsolute, CultureInfo.InvariantCulture);
            // ReferenceStyle and RelativeTo are not read, so the address is always in A1 style,
            // where Excel gives R1C1 text for xlR1C1.
            string address = string.Join(",", this.Areas.Select(a => A1Reference.Format(a, rowAbsolute, columnAbsolute)));
            if (OptionalArgument.IsGiven(External) && Convert.ToBoolean(External, CultureInfo.InvariantCulture))
            {
                WorkbookClass workbook = this.Worksheet.Application.Workbooks.Cast<WorkbookClass>().First(w => w.Sheets.Cast<WorksheetClass>().Contains(this.Worksheet));
                // The sheet and workbook names are never put in single quotes here. Excel quotes
                // them when they contain spaces or other special characters.
                address = "[" + workbook.Name + "]" + this.Worksheet.Name + "!" + address;
            }

            return address;
        }

        /// <inheritdoc />
        public Range get_End(XlDirection Direction)
        {
            int rowStep, columnStep;
            switch (Direction)
            {
                case XlDirection.xlUp:
                    rowStep = -1;
                    columnStep = 0;
                    break;
                // Only xlUp is supported in this stub. Excel also moves for xlDown, xlToLeft and
                // xlToRight.
                default:
                    throw new ArgumentOutOfRangeException(nameof(Direction));
            }

            int row = this.Areas[0].Row1;
            int column = this.Areas[0].Column1;
            bool CanStep() => row + rowStep >= 1 && row + rowStep <= A1Reference.MaxRows && column + columnStep >= 1 && column + columnStep <= A1Reference.MaxColumns;
            bool HasContent(int r, int c) => this.Worksheet.GetCell(r, c) != null;

            if (!CanStep())
            {
                return this.Worksheet.Cell(row, column);
            }

            if (HasContent(row, column) && HasContent(row + rowStep, column + columnStep))
            {
                // Inside a block of data: move to its last filled cell.
                while (CanStep() && HasContent(row + rowStep, column + columnStep))
                {
                    row += rowStep;
                    column += columnStep;
                }
            }
            else
            {
                // At the edge of a block or in empty cells: move to the next filled cell, or to the
                // edge of the sheet.
                row += rowStep;
                column += columnStep;
                while (!HasContent(row, column) && CanStep())
                {
                    row += rowStep;
                    column += columnStep;
                }
            }

            return this.Worksheet.Cell(row, column);
        }

        /// <inheritdoc />
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null, XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            // Excel keeps the settings of each Find for the next one.
            var application = (ApplicationClass)this.Worksheet.Application;
            if (OptionalArgument.IsGiven(LookIn))
            {
                application.FindLookIn = (XlFindLookIn)Convert.ToInt32(LookIn, CultureInfo.InvariantCulture);
            }

            if (OptionalArgument.IsGiven(LookAt))
            {
                application.FindLookAt = (XlLookAt)Convert.ToInt32(LookAt, CultureInfo.InvariantCulture);
            }

            if (OptionalArgument.IsGiven(MatchCase))
            {
                application.FindMatchCase = Convert.ToBoolean(MatchCase, CultureInfo.InvariantCulture);
            }

            if (!OptionalArgument.IsGiven(What))
            {
                return null;
            }

            string what = Convert.ToString(What, CultureInfo.CurrentCulture);
            StringComparison comparison = application.FindMatchCase ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;

            // The search runs by rows and starts after the After cell (the top-left cell when it is
            // left out), going round to the start of the range, so that the After cell comes last.
            var after = After as RangeClass;
            (int Row, int Column) start = after != null ? (after.Row, after.Column) : (this.Row, this.Column);
            List<KeyValuePair<(int Row, int Column), CellData>> cells = this.Worksheet.CellStore
                .Where(c => this.Areas.Any(a => a.Contains(c.Key.Row, c.Key.Column)))
                .OrderBy(c => c.Key.Row)
                .ThenBy(c => c.Key.Column)
                .ToList();
            bool IsAfterStart(KeyValuePair<(int Row, int Column), CellData> c) => c.Key.Row > start.Row || (c.Key.Row == start.Row && c.Key.Column > start.Column);

            // SearchOrder and SearchDirection are not read, so the search always goes forward by
            // rows. Excel can search by columns or backwards with xlPrevious.
            foreach (KeyValuePair<(int Row, int Column), CellData> cell in cells.Where(IsAfterStart).Concat(cells.Where(c => !IsAfterStart(c))))
            {
                string text = application.FindLookIn == XlFindLookIn.xlFormulas ? cell.Value.Formula ?? ValueText(cell.Value.Value) : ValueText(cell.Value.Value);
                bool found = application.FindLookAt == XlLookAt.xlWhole ? string.Equals(text, what, comparison) : text.IndexOf(what, comparison) >= 0;
                if (found)
                {
                    return this.Worksheet.Cell(cell.Key.Row, cell.Key.Column);
                }
            }

            return null;
        }

        /// <inheritdoc />
        public dynamic get_Value(object RangeValueDataType = null)
        {
            // RangeValueDataType is ignored here, so Excel's other value formats are never
            // produced.
            return this.Value2;
        }

        /// <inheritdoc />
        public void set_Value(object RangeValueDataType, object value)
        {
            this.Value2 = value;
        }

        /// <inheritdoc />
        public Range get_Resize(object RowSize = null, object ColumnSize = null)
        {
            RangeArea first = this.Areas[0];
            int rows = OptionalArgument.IsGiven(RowSize) ? Convert.ToInt32(RowSize, CultureInfo.InvariantCulture) : first.RowCount;
            int columns = OptionalArgument.IsGiven(ColumnSize) ? Convert.ToInt32(ColumnSize, CultureInfo.InvariantCulture) : first.ColumnCount;
            if (rows < 1 || columns < 1)
            {
                throw new COMException("Exception from HRESULT: 0x800A03EC", A1Reference.GenericError);
            }

            return this.Worksheet.Block(first.Row1, first.Column1, first.Row1 + rows - 1, first.Column1 + columns - 1, this.kind);
        }

        /// <inheritdoc />
        public Range get_Offset(object RowOffset = null, object ColumnOffset = null)
        {
            int rows = OptionalArgument.IsGiven(RowOffset) ? Convert.ToInt32(RowOffset, CultureInfo.InvariantCulture) : 0;
            int columns = OptionalArgument.IsGiven(ColumnOffset) ? Convert.ToInt32(ColumnOffset, CultureInfo.InvariantCulture) : 0;
            RangeArea first = this.Areas[0];
            return this.Worksheet.Block(first.Row1 + rows, first.Column1 + columns, first.Row2 + rows, first.Column2 + columns, this.kind);
        }

        /// <inheritdoc />
        public dynamic Group(object Start = null, object End = null, object By = null, object Periods = null)
        {
            // Only rows are grouped, even for whole columns, where Excel groups the columns.
            // Start, End, By and Periods have no effect.
            foreach (int row in this.Areas.SelectMany(a => Enumerable.Range(a.Row1, a.RowCount)).Distinct())
            {
                this.Worksheet.OutlineLevels.TryGetValue(row, out int level);
                this.Worksheet.OutlineLevels[row] = Math.Min(level + 1, 7);
            }

            return true;
        }

        /// <inheritdoc />
        public dynamic Ungroup()
        {
            foreach (int row in this.Areas.SelectMany(a => Enumerable.Range(a.Row1, a.RowCount)).Distinct())
            {
                if (this.Worksheet.OutlineLevels.TryGetValue(row, out int level))
                {
                    if (level <= 1)
                    {
                        this.Worksheet.OutlineLevels.Remove(row);
                    }
                    else
                    {
                        this.Worksheet.OutlineLevels[row] = level - 1;
                    }
                }
            }

            return true;
        }

        /// <inheritdoc />
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            int values = OptionalArgument.IsGiven(Value) ? Convert.ToInt32(Value, CultureInfo.InvariantCulture) : 0;
            bool Matches(CellData cell)
            {
                switch (Type)
                {
                    case XlCellType.xlCellTypeConstants:
                        return cell.Formula == null && (values == 0 || (values & (int)(cell.Value is string ? XlSpecialCellsValue.xlTextValues : cell.Value is bool ? XlSpecialCellsValue.xlLogical : XlSpecialCellsValue.xlNumbers)) != 0);
                    // Only cells that hold something can match here, because the search starts
                    // from stored cells. Excel's visible cells also include empty ones.
                    case XlCellType.xlCellTypeVisible:
                        return true;
                    // Every other type, xlCellTypeBlanks among them, selects formula cells in this
                    // stub, unlike Excel.
                    default:
                        return cell.Formula != null;
                }
            }

            // Each found cell becomes an area of its own, so the address lists every cell. Excel
            // joins neighbouring cells into larger areas.
            List<RangeArea> cells = this.StoredCells()
                .Where(c => Matches(c.Value))
                .Where(c => Type != XlCellType.xlCellTypeVisible || (!this.Worksheet.HiddenRows.Contains(c.Key.Row) && !this.Worksheet.HiddenColumns.Contains(c.Key.Column)))
                .OrderBy(c => c.Key.Row)
                .ThenBy(c => c.Key.Column)
                .Select(c => new RangeArea(c.Key.Row, c.Key.Column, c.Key.Row, c.Key.Column))
                .ToList();
            if (cells.Count == 0)
            {
                throw new COMException("No cells were found.", A1Reference.GenericError);
            }

            return new RangeClass(this.Worksheet, cells, RangeKind.Cells);
        }

        /// <inheritdoc />
        public Comment AddComment(object Text = null)
        {
            // An existing note is overwritten here, whereas Excel raises an error when the cell
            // already has a comment.
            this.Worksheet.GetOrCreateFormat(this.Row, this.Column).Comment = OptionalArgument.IsGiven(Text) ? Convert.ToString(Text, CultureInfo.CurrentCulture) : string.Empty;
            return new CommentClass(this.Worksheet, this.Row, this.Column);
        }

        /// <inheritdoc />
        public void ClearComments()
        {
            foreach (CellFormat format in this.StoredFormats().Select(f => f.Value))
            {
                format.Comment = null;
            }
        }

        /// <inheritdoc />
        public dynamic Select()
        {
            this.Worksheet.Activate();
            this.Worksheet.Selection = this;
            ((ApplicationClass)this.Worksheet.Application).OnSheetSelectionChange(this.Worksheet, this);
            return true;
        }

        /// <inheritdoc />
        public dynamic ClearFormats()
        {
            foreach (var entry in this.StoredFormats().ToList())
            {
                // Notes and validations are no formatting: they stay.
                if (entry.Value.Comment == null && !entry.Value.HasValidation)
                {
                    this.Worksheet.Formats.Remove(entry.Key);
                }
                else
                {
                    this.Worksheet.Formats[entry.Key] = new CellFormat { Comment = entry.Value.Comment, HasValidation = entry.Value.HasValidation };
                }
            }

            return true;
        }

        /// <inheritdoc />
        public dynamic Clear()
        {
            foreach (var entry in this.StoredFormats().ToList())
            {
                this.Worksheet.Formats.Remove(entry.Key);
            }

            return this.ClearContents();
        }

        /// <inheritdoc />
        public dynamic ClearContents()
        {
            this.Change(() => this.Write(null));
            return true;
        }

        /// <inheritdoc />
        public dynamic AutoFit()
        {
            if (this.kind == RangeKind.Columns)
            {
                // A column fits its longest text; there is no rendering, so a character is a unit.
                foreach (int column in this.Areas.SelectMany(a => Enumerable.Range(a.Column1, a.ColumnCount)).Distinct().ToList())
                {
                    int longest = this.Worksheet.CellStore.Where(c => c.Key.Column == column).Select(c => ValueText(c.Value.Value).Length).DefaultIfEmpty(0).Max();
                    this.Worksheet.ColumnWidths[column] = Math.Max(WorksheetClass.StandardColumnWidth, longest + 1d);
                }

                return true;
            }

            foreach (int row in this.Areas.SelectMany(a => Enumerable.Range(a.Row1, a.RowCount)))
            {
                this.Worksheet.RowHeights.Remove(row);
            }

            return true;
        }

        /// <inheritdoc />
        public dynamic Insert(object Shift = null, object CopyOrigin = null)
        {
            RangeArea first = this.Areas[0];
            // When Shift is left out, cells move down unless the range was made from Columns.
            // Excel decides the direction from the shape of the range. CopyOrigin is not read.
            if (this.kind == RangeKind.Columns || (OptionalArgument.IsGiven(Shift) && Convert.ToInt32(Shift, CultureInfo.InvariantCulture) == (int)XlInsertShiftDirection.xlShiftToRight))
            {
                this.Worksheet.ShiftColumns(first.Column1, first.ColumnCount, first.Row1, first.Row2);

                // As in Excel, the range moves on with its cells.
                this.Areas = this.Areas.Select(a => new RangeArea(a.Row1, a.Column1 + first.ColumnCount, a.Row2, a.Column2 + first.ColumnCount)).ToList();
                return true;
            }

            this.Worksheet.ShiftRows(first.Row1, first.RowCount, first.Column1, first.Column2);
            this.Areas = this.Areas.Select(a => new RangeArea(a.Row1 + first.RowCount, a.Column1, a.Row2 + first.RowCount, a.Column2)).ToList();
            return true;
        }

        /// <inheritdoc />
        public dynamic Delete(object Shift = null)
        {
            RangeArea first = this.Areas[0];
            foreach ((int Row, int Column) key in this.Worksheet.CellStore.Keys.Concat(this.Worksheet.Formats.Keys).Where(k => first.Contains(k.Row, k.Column)).ToList())
            {
                this.Worksheet.CellStore.Remove(key);
                this.Worksheet.Formats.Remove(key);
            }

            // As with Insert, a left-out Shift means up unless the range was made from Columns,
            // whereas Excel chooses by the range's shape.
            if (this.kind == RangeKind.Columns || (OptionalArgument.IsGiven(Shift) && Convert.ToInt32(Shift, CultureInfo.InvariantCulture) == (int)XlDeleteShiftDirection.xlShiftToLeft))
            {
                this.Worksheet.ShiftColumns(first.Column2 + 1, -first.ColumnCount, first.Row1, first.Row2);
                return true;
            }

            this.Worksheet.ShiftRows(first.Row2 + 1, -first.RowCount, first.Column1, first.Column2);
            return true;
        }

        /// <summary>
        /// Enumerates the items of the range: its cells (left to right, then down, area by area),
        /// or its rows or columns.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (RangeArea area in this.Areas)
            {
                switch (this.kind)
                {
                    case RangeKind.Rows:
                        for (int row = area.Row1; row <= area.Row2; row++)
                        {
                            yield return new RangeClass(this.Worksheet, new[] { new RangeArea(row, area.Column1, row, area.Column2) }, RangeKind.Rows);
                        }

                        break;
                    case RangeKind.Columns:
                        for (int column = area.Column1; column <= area.Column2; column++)
                        {
                            yield return new RangeClass(this.Worksheet, new[] { new RangeArea(area.Row1, column, area.Row2, column) }, RangeKind.Columns);
                        }

                        break;
                    default:
                        for (int row = area.Row1; row <= area.Row2; row++)
                        {
                            for (int column = area.Column1; column <= area.Column2; column++)
                            {
                                yield return this.Worksheet.Cell(row, column);
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Reads a format setting of the first cell.
        /// </summary>
        internal object ReadFormat(Func<CellFormat, object> read)
        {
            // Only the first cell is read. Excel gives null for NumberFormat when the cells of the
            // range differ.
            return read(this.Worksheet.GetFormat(this.Row, this.Column) ?? new CellFormat());
        }

        /// <summary>
        /// Changes a format setting of every cell of the range.
        /// </summary>
        internal void WriteFormat(Action<CellFormat> write)
        {
            foreach (RangeArea area in this.Areas)
            {
                if ((long)area.RowCount * area.ColumnCount > MaxFormattedCells)
                {
                    foreach ((int Row, int Column) key in this.Worksheet.CellStore.Keys.Concat(this.Worksheet.Formats.Keys).Where(k => area.Contains(k.Row, k.Column)).Distinct().ToList())
                    {
                        write(this.Worksheet.GetOrCreateFormat(key.Row, key.Column));
                    }

                    continue;
                }

                for (int row = area.Row1; row <= area.Row2; row++)
                {
                    for (int column = area.Column1; column <= area.Column2; column++)
                    {
                        write(this.Worksheet.GetOrCreateFormat(row, column));
                    }
                }
            }
        }

        /// <summary>
        /// Makes a change to the cells as Excel does: the previous contents are kept for Undo, and
        /// SheetChange is raised afterwards (both only while events are enabled).
        /// </summary>
        private void Change(Action change)
        {
            var application = (ApplicationClass)this.Worksheet.Application;
            if (application.EnableEvents && this.Areas.All(a => (long)a.RowCount * a.ColumnCount <= MaxFormattedCells))
            {
                application.RecordUndo(this.Worksheet, this.Areas.SelectMany(a => Enumerable.Range(a.Row1, a.RowCount).SelectMany(r => Enumerable.Range(a.Column1, a.ColumnCount).Select(c => (r, c)))));
            }

            change();
            application.OnSheetChange(this.Worksheet, this);
        }

        /// <summary>
        /// Gets the non-empty cells of the range.
        /// </summary>
        private IEnumerable<KeyValuePair<(int Row, int Column), CellData>> StoredCells()
        {
            return this.Worksheet.CellStore.Where(c => this.Areas.Any(a => a.Contains(c.Key.Row, c.Key.Column))).ToList();
        }

        /// <summary>
        /// Gets the formatted cells of the range.
        /// </summary>
        private IEnumerable<KeyValuePair<(int Row, int Column), CellFormat>> StoredFormats()
        {
            return this.Worksheet.Formats.Where(c => this.Areas.Any(a => a.Contains(c.Key.Row, c.Key.Column))).ToList();
        }

        /// <summary>
        /// Gets the text of a value as a cell shows it.
        /// </summary>
        private static string ValueText(object value)
        {
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        /// <summary>
        /// Gets a one-based index: a number, or column letters.
        /// </summary>
        private static int Number(object index)
        {
            return index is string letters && letters.Length > 0 && char.IsLetter(letters[0])
                ? A1Reference.ColumnNumber(letters)
                : Convert.ToInt32(index, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the cells: one value for one cell, a one-based two-dimensional array of the first
        /// area for several.
        /// </summary>
        private object Read(Func<CellData, object> read)
        {
            RangeArea first = this.Areas[0];
            if (this.Areas.Count == 1 && first.RowCount == 1 && first.ColumnCount == 1)
            {
                return read(this.Worksheet.GetCell(first.Row1, first.Column1));
            }

            var values = (object[,])Array.CreateInstance(typeof(object), new[] { first.RowCount, first.ColumnCount }, new[] { 1, 1 });
            for (int row = 1; row <= first.RowCount; row++)
            {
                for (int column = 1; column <= first.ColumnCount; column++)
                {
                    values[row, column] = read(this.Worksheet.GetCell(first.Row1 + row - 1, first.Column1 + column - 1));
                }
            }

            return values;
        }

        /// <summary>
        /// Writes the cells: a two-dimensional array fills the first area from its top-left cell, any
        /// other input goes into every cell.
        /// </summary>
        private void Write(object input)
        {
            RangeArea first = this.Areas[0];
            if (input is Array array && array.Rank <= 2)
            {
                // As in Excel, a one-dimensional array is a row, written on each row of the range.
                int rowBase = array.GetLowerBound(0), columnBase = array.GetLowerBound(array.Rank - 1);
                // Cells of the range beyond the array's size are left as they were. Excel fills
                // them with #N/A.
                for (int row = 0; row < (array.Rank == 1 ? first.RowCount : Math.Min(array.GetLength(0), first.RowCount)); row++)
                {
                    for (int column = 0; column < Math.Min(array.GetLength(array.Rank - 1), first.ColumnCount); column++)
                    {
                        this.Worksheet.SetInput(first.Row1 + row, first.Column1 + column, array.Rank == 1 ? array.GetValue(columnBase + column) : array.GetValue(rowBase + row, columnBase + column));
                    }
                }

                return;
            }

            if (input == null || (input is string text && text.Length == 0))
            {
                // Clearing touches only the cells that hold something.
                foreach ((int Row, int Column) key in this.Worksheet.CellStore.Keys.Where(k => this.Areas.Any(a => a.Contains(k.Row, k.Column))).ToList())
                {
                    this.Worksheet.CellStore.Remove(key);
                }

                return;
            }

            foreach (RangeArea area in this.Areas)
            {
                for (int row = area.Row1; row <= area.Row2; row++)
                {
                    for (int column = area.Column1; column <= area.Column2; column++)
                    {
                        this.Worksheet.SetInput(row, column, input);
                    }
                }
            }
        }
    }
}
