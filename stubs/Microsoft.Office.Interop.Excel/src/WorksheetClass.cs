// Stand-in for an Excel worksheet (Microsoft.Office.Interop.Excel). Excel is a host program and
// cannot run here; this class keeps a worksheet in memory: its non-empty cells (values, and
// formulas kept as text), its custom properties and its settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Worksheet"/>.
    /// </summary>
    public partial class WorksheetClass : Worksheet
    {
        /// <summary>
        /// The area of every cell of the sheet.
        /// </summary>
        private static readonly RangeArea WholeSheet = new RangeArea(1, 1, A1Reference.MaxRows, A1Reference.MaxColumns);

        private readonly WorkbookClass workbook;

        private XlSheetVisibility visibility;

        private string name;

        internal WorksheetClass(WorkbookClass workbook, string name)
        {
            this.workbook = workbook;
            this.Name = name;
            this.CustomProperties = new CustomPropertiesClass();
            this.Names = new NamesClass(this);
            this.visibility = XlSheetVisibility.xlSheetVisible;
            this.Selection = this.Cell(1, 1);
            this.Range = new IndexedProperty<Range>(
                arguments => this.get_Range(IndexedProperty<Range>.Argument(arguments, 0), IndexedProperty<Range>.Argument(arguments, 1)));
        }

        /// <inheritdoc />
        public event DocEvents_ChangeEventHandler Change;

        /// <inheritdoc />
        public event DocEvents_SelectionChangeEventHandler SelectionChange;

        /// <inheritdoc />
        public event DocEvents_CalculateEventHandler Calculate;

        /// <inheritdoc />
        /// <remarks>As in Excel, the formulas of the workbook that refer to the sheet take its new name.</remarks>
        public string Name
        {
            get => this.name;
            set
            {
                string oldName = this.name;
                this.name = value;
                if (oldName != null && this.workbook.WorksheetList.Contains(this))
                {
                    this.RenameReferences(oldName, value);
                }
            }
        }

        /// <inheritdoc />
        public Application Application => this.workbook.ApplicationClass;

        /// <inheritdoc />
        public CustomProperties CustomProperties { get; }

        /// <inheritdoc />
        public Names Names { get; }

        /// <inheritdoc />
        public dynamic Parent => this.workbook;

        /// <inheritdoc />
        public bool DisplayPageBreaks { get; set; }

        /// <inheritdoc />
        public IndexedProperty<Range> Range { get; }

        /// <inheritdoc />
        public Range Rows => new RangeClass(this, new[] { WholeSheet }, RangeKind.Rows);

        /// <inheritdoc />
        public Range Columns => new RangeClass(this, new[] { WholeSheet }, RangeKind.Columns);

        /// <inheritdoc />
        public Range Cells => new RangeClass(this, new[] { WholeSheet }, RangeKind.Cells);

        /// <inheritdoc />
        XlSheetVisibility _Worksheet.Visible
        {
            get => this.visibility;
            set => this.SetVisibility(value);
        }

        /// <summary>
        /// Gets or sets whether the worksheet is shown; read late-bound, as Excel gives it then,
        /// it is the number of the <see cref="XlSheetVisibility"/> value.
        /// </summary>
        public dynamic Visible
        {
            get => (int)this.visibility;
            set => this.SetVisibility((XlSheetVisibility)Convert.ToInt32(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Shows or hides the worksheet; hiding the active sheet activates the next shown one, as
        /// Excel does.
        /// </summary>
        private void SetVisibility(XlSheetVisibility value)
        {
            this.visibility = value;
            if (value != XlSheetVisibility.xlSheetVisible && this.workbook.ActiveSheet == this)
            {
                List<WorksheetClass> sheets = this.workbook.WorksheetList;
                int index = sheets.IndexOf(this);
                sheets.Skip(index + 1).Concat(sheets.Take(index).Reverse())
                    .FirstOrDefault(s => s.visibility == XlSheetVisibility.xlSheetVisible)?.Activate();
            }
        }

        /// <inheritdoc />
        public bool EnableOutlining { get; set; }

        /// <summary>
        /// Gets a value indicating whether the worksheet is protected.
        /// </summary>
        public bool ProtectContents { get; private set; }

        /// <summary>
        /// Gets or sets the selection of the worksheet.
        /// </summary>
        internal RangeClass Selection { get; set; }

        /// <summary>
        /// Gets the formats of the formatted cells, by row and column number.
        /// </summary>
        internal Dictionary<(int Row, int Column), CellFormat> Formats { get; } = new Dictionary<(int Row, int Column), CellFormat>();

        /// <summary>
        /// Gets the heights of the rows whose height was set, by row number.
        /// </summary>
        internal Dictionary<int, double> RowHeights { get; } = new Dictionary<int, double>();

        /// <summary>
        /// Gets the outline levels of the grouped rows, by row number.
        /// </summary>
        internal Dictionary<int, int> OutlineLevels { get; } = new Dictionary<int, int>();

        /// <summary>
        /// Gets the non-empty cells, by row and column number.
        /// </summary>
        internal Dictionary<(int Row, int Column), CellData> CellStore { get; } = new Dictionary<(int Row, int Column), CellData>();

        /// <inheritdoc />
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            List<RangeArea> areas = this.Resolve(Cell1);
            if (!OptionalArgument.IsGiven(Cell2))
            {
                return new RangeClass(this, areas, RangeKind.Cells);
            }

            // Two references give the smallest block that holds both.
            areas.AddRange(this.Resolve(Cell2));
            var block = new RangeArea(areas.Min(a => a.Row1), areas.Min(a => a.Column1), areas.Max(a => a.Row2), areas.Max(a => a.Column2));
            return new RangeClass(this, new[] { block }, RangeKind.Cells);
        }

        /// <inheritdoc />
        public void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null, object UserInterfaceOnly = null, object AllowFormattingCells = null, object AllowFormattingColumns = null, object AllowFormattingRows = null, object AllowInsertingColumns = null, object AllowInsertingRows = null, object AllowInsertingHyperlinks = null, object AllowDeletingColumns = null, object AllowDeletingRows = null, object AllowSorting = null, object AllowFiltering = null, object AllowUsingPivotTables = null)
        {
            this.ProtectContents = true;
        }

        /// <inheritdoc />
        public void Unprotect(object Password = null)
        {
            this.ProtectContents = false;
        }

        /// <inheritdoc />
        public void Select(object Replace = null)
        {
            this.Activate();
        }

        /// <inheritdoc />
        public void Activate()
        {
            if (this.workbook.ActiveSheet == this && this.workbook.ApplicationClass.ActiveWorkbookClass == this.workbook)
            {
                return;
            }

            this.workbook.ActiveSheet = this;
            this.workbook.ApplicationClass.ActiveWorkbookClass = this.workbook;
            this.workbook.ApplicationClass.OnSheetActivate(this);
        }

        /// <inheritdoc />
        public void Delete()
        {
            List<WorksheetClass> sheets = this.workbook.WorksheetList;
            if (sheets.Count == 1)
            {
                // A workbook keeps at least one sheet.
                throw new COMException("Exception from HRESULT: 0x800A03EC", A1Reference.GenericError);
            }

            int index = sheets.IndexOf(this);
            sheets.Remove(this);
            if (this.workbook.ActiveSheet == this)
            {
                sheets[Math.Min(index, sheets.Count - 1)].Activate();
            }
        }

        /// <summary>
        /// Raises Change.
        /// </summary>
        internal void OnChange(RangeClass target)
        {
            this.Change?.Invoke(target);
        }

        /// <summary>
        /// Raises SelectionChange.
        /// </summary>
        internal void OnSelectionChange(RangeClass target)
        {
            this.SelectionChange?.Invoke(target);
        }

        /// <summary>
        /// Raises Calculate.
        /// </summary>
        internal void OnCalculate()
        {
            this.Calculate?.Invoke();
        }

        /// <summary>
        /// Gets the format of a cell, or <c>null</c> when it has the defaults.
        /// </summary>
        internal CellFormat GetFormat(int row, int column)
        {
            this.Formats.TryGetValue((row, column), out CellFormat format);
            return format;
        }

        /// <summary>
        /// Gets the format of a cell, creating it with the defaults.
        /// </summary>
        internal CellFormat GetOrCreateFormat(int row, int column)
        {
            if (!this.Formats.TryGetValue((row, column), out CellFormat format))
            {
                format = new CellFormat();
                this.Formats[(row, column)] = format;
            }

            return format;
        }

        /// <summary>
        /// Moves the cells of the columns from the first row on down by the count (a negative count
        /// moves them up, over deleted cells): their contents and formats, and for whole rows their
        /// heights and outline levels.
        /// </summary>
        internal void ShiftRows(int firstRow, int count, int column1, int column2)
        {
            Shift(this.CellStore, firstRow, count, column1, column2);
            Shift(this.Formats, firstRow, count, column1, column2);
            this.MoveReferences(true, firstRow, count, column1, column2);
            if (column1 == 1 && column2 == A1Reference.MaxColumns)
            {
                // Only whole rows take their heights and outline levels along.
                ShiftKeys(this.RowHeights, firstRow, count);
                ShiftKeys(this.OutlineLevels, firstRow, count);
            }
        }

        /// <summary>
        /// Gets the range of a block of cells.
        /// </summary>
        internal RangeClass Block(int row1, int column1, int row2, int column2, RangeKind kind)
        {
            var area = new RangeArea(row1, column1, row2, column2);
            if (area.Row1 < 1 || area.Column1 < 1 || area.Row2 > A1Reference.MaxRows || area.Column2 > A1Reference.MaxColumns)
            {
                throw new COMException("Exception from HRESULT: 0x800A03EC", A1Reference.GenericError);
            }

            return new RangeClass(this, new[] { area }, kind);
        }

        /// <summary>
        /// Gets the range of one cell.
        /// </summary>
        internal RangeClass Cell(int row, int column)
        {
            if (!WholeSheet.Contains(row, column))
            {
                throw new COMException("Exception from HRESULT: 0x800A03EC", A1Reference.GenericError);
            }

            return new RangeClass(this, new[] { new RangeArea(row, column, row, column) }, RangeKind.Cells);
        }

        /// <summary>
        /// Gets the content of a cell, or <c>null</c> when it is empty.
        /// </summary>
        internal CellData GetCell(int row, int column)
        {
            this.CellStore.TryGetValue((row, column), out CellData cell);
            return cell;
        }

        /// <summary>
        /// Enters a value into a cell as a user types it: a text that starts with '=' is a formula,
        /// a text that reads as a number is a number, and <c>null</c> or an empty text clears the cell.
        /// </summary>
        internal void SetInput(int row, int column, object input)
        {
            if (input == null || (input is string empty && empty.Length == 0))
            {
                this.CellStore.Remove((row, column));
                return;
            }

            var cell = new CellData();
            if (input is string text)
            {
                if (text.Length > 1 && text[0] == '=')
                {
                    cell.Formula = text;
                }
                else if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double number))
                {
                    cell.Value = number;
                }
                else
                {
                    cell.Value = text;
                }
            }
            else if (input is int || input is long || input is short || input is byte || input is float || input is decimal || input is uint || input is ulong || input is ushort || input is sbyte)
            {
                // Excel keeps every number as a double.
                cell.Value = Convert.ToDouble(input, CultureInfo.InvariantCulture);
            }
            else
            {
                cell.Value = input;
            }

            this.CellStore[(row, column)] = cell;
        }

        /// <summary>
        /// Gets the areas of a reference or of a range of this sheet.
        /// </summary>
        private List<RangeArea> Resolve(object cell)
        {
            switch (cell)
            {
                case string reference:
                    return ((NamesClass)this.Names).Resolve(reference) ?? A1Reference.Parse(reference, this.workbook.ApplicationClass.ListSeparator);
                case RangeClass range when range.Worksheet == this:
                    return range.Areas.ToList();
                default:
                    throw new COMException("Exception from HRESULT: 0x800A03EC", A1Reference.GenericError);
            }
        }
    
        private static void Shift<T>(Dictionary<(int Row, int Column), T> store, int firstRow, int count, int column1, int column2)
        {
            List<KeyValuePair<(int Row, int Column), T>> moved = store.Where(e => e.Key.Row >= firstRow && e.Key.Column >= column1 && e.Key.Column <= column2).ToList();
            foreach (var entry in moved)
            {
                store.Remove(entry.Key);
            }

            foreach (var entry in moved)
            {
                int row = entry.Key.Row + count;
                if (row >= 1 && row <= A1Reference.MaxRows)
                {
                    store[(row, entry.Key.Column)] = entry.Value;
                }
            }
        }

        private static void ShiftKeys<T>(Dictionary<int, T> store, int firstRow, int count)
        {
            List<KeyValuePair<int, T>> moved = store.Where(e => e.Key >= firstRow).ToList();
            foreach (var entry in moved)
            {
                store.Remove(entry.Key);
            }

            foreach (var entry in moved)
            {
                int row = entry.Key + count;
                if (row >= 1 && row <= A1Reference.MaxRows)
                {
                    store[row] = entry.Value;
                }
            }
        }
    }
}
