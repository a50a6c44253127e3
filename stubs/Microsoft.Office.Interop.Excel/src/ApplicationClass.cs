// Stand-in for the Excel application (Microsoft.Office.Interop.Excel). Excel is a host program and
// cannot run here; this class is a plain in-memory model of it: open workbooks, application
// settings, the built-in command bar that tells edit mode, and the Find settings Excel keeps.
// There is no user interface and no calculation engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Application"/>.
    /// </summary>
    public partial class ApplicationClass : Application
    {
        /// <summary>
        /// The built-in id of the Lock Cells button of the Worksheet Menu Bar; Excel disables it while
        /// a cell is edited.
        /// </summary>
        private const int LockCellsControlId = 18;

        /// <summary>
        /// The control type of a button.
        /// </summary>
        private const int ButtonControlType = 1;

        /// <summary>
        /// The built-in ids of the cell context menu's buttons: Cut, Copy, Paste, Paste Special,
        /// and New, Edit and Delete Note.
        /// </summary>
        private static readonly int[] CellMenuControlIds = { 3181, 295, 31402, 31435, 2056, 1592, 2031 };

        /// <summary>
        /// The built-in ids of the row context menu's buttons: Copy and Delete.
        /// </summary>
        private static readonly int[] RowMenuControlIds = { 3183, 293 };

        /// <summary>
        /// The cells the user changed last, with their contents before the change, for Undo.
        /// </summary>
        private List<KeyValuePair<(WorksheetClass Sheet, int Row, int Column), CellData>> undoRecord;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationClass"/> class, with no workbook open.
        /// </summary>
        public ApplicationClass()
        {
            this.Workbooks = new WorkbooksClass(this);
            this.CommandBars = new CommandBarsClass(new[]
            {
                new CommandBarClass("Worksheet Menu Bar", new[] { new CommandBarControlClass(ButtonControlType, LockCellsControlId) }),
                new CommandBarClass("Cell", CellMenuControlIds.Select(id => new CommandBarControlClass(ButtonControlType, id))),
                new CommandBarClass("Row", RowMenuControlIds.Select(id => new CommandBarControlClass(ButtonControlType, id))),
            });
            this.WorksheetFunction = new WorksheetFunctionClass();
            this.International = new IndexedProperty<dynamic>(arguments => this.get_International(IndexedProperty<dynamic>.Argument(arguments, 0)));
            this.ScreenUpdating = true;
            this.EnableEvents = true;
            this.Calculation = XlCalculation.xlCalculationAutomatic;
            this.FindLookIn = XlFindLookIn.xlFormulas;
            this.FindLookAt = XlLookAt.xlPart;
        }

        /// <inheritdoc />
        public event AppEvents_SheetActivateEventHandler SheetActivate;

        /// <inheritdoc />
        public event AppEvents_SheetChangeEventHandler SheetChange;

        /// <inheritdoc />
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;

        /// <inheritdoc />
        public event AppEvents_SheetBeforeRightClickEventHandler SheetBeforeRightClick;

        /// <inheritdoc />
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;

        /// <inheritdoc />
        public event AppEvents_SheetCalculateEventHandler SheetCalculate;

        /// <inheritdoc />
        public Workbooks Workbooks { get; }

        /// <inheritdoc />
        public Workbook ActiveWorkbook => this.ActiveWorkbookClass;

        /// <inheritdoc />
        public Window ActiveWindow => this.ActiveWorkbookClass?.Windows[1];

        /// <inheritdoc />
        /// <remarks>The in-memory model opens no workbook in protected view.</remarks>
        public ProtectedViewWindow ActiveProtectedViewWindow => null;

        /// <inheritdoc />
        public Windows Windows => new WindowsClass(this.Workbooks.Cast<WorkbookClass>().SelectMany(w => w.Windows.Cast<WindowClass>()));

        /// <inheritdoc />
        public dynamic Selection => this.ActiveWorkbookClass?.ActiveSheet.Selection;

        /// <inheritdoc />
        public Range ActiveCell => this.ActiveWorkbookClass?.ActiveSheet.Selection.TopLeftCell;

        /// <inheritdoc />
        /// <remarks>0 (no window) until the host gives the application a native window.</remarks>
        public int Hwnd { get; set; }

        /// <inheritdoc />
        public string Version => "16.0";

        /// <inheritdoc />
        public bool DisplayAlerts { get; set; } = true;

        /// <inheritdoc />
        public WorksheetFunction WorksheetFunction { get; }

        /// <summary>
        /// Gets a value indicating whether Quit was called.
        /// </summary>
        public bool HasQuit { get; private set; }

        /// <inheritdoc />
        public dynamic ActiveSheet => this.ActiveWorkbookClass?.ActiveSheet;

        /// <inheritdoc />
        public bool ScreenUpdating { get; set; }

        /// <inheritdoc />
        public bool EnableEvents { get; set; }

        /// <inheritdoc />
        public XlCalculation Calculation { get; set; }

        /// <inheritdoc />
        /// <remarks>The in-memory model handles each call at once, so it is always ready.</remarks>
        public bool Ready => true;

        /// <inheritdoc />
        public CommandBars CommandBars { get; }

        /// <inheritdoc />
        public IndexedProperty<dynamic> International { get; }

        /// <summary>
        /// Gets or sets the active workbook.
        /// </summary>
        internal WorkbookClass ActiveWorkbookClass { get; set; }

        /// <summary>
        /// Gets the list separator of the regional settings.
        /// </summary>
        internal string ListSeparator => CultureInfo.CurrentCulture.TextInfo.ListSeparator;

        /// <summary>
        /// Gets or sets what the last Find compared with.
        /// </summary>
        internal XlFindLookIn FindLookIn { get; set; }

        /// <summary>
        /// Gets or sets how much of a cell the last Find matched.
        /// </summary>
        internal XlLookAt FindLookAt { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the last Find matched case.
        /// </summary>
        internal bool FindMatchCase { get; set; }

        /// <inheritdoc />
        public dynamic get_International(object Index = null)
        {
            switch ((XlApplicationInternational)Convert.ToInt32(Index, CultureInfo.InvariantCulture))
            {
                case XlApplicationInternational.xlListSeparator:
                    return this.ListSeparator;
                default:
                    throw new COMException("Exception from HRESULT: 0x800A03EC", A1Reference.GenericError);
            }
        }

        /// <inheritdoc />
        public Range Union(Range Arg1, Range Arg2)
        {
            var first = (RangeClass)Arg1;
            var second = (RangeClass)Arg2;
            if (first.Worksheet != second.Worksheet)
            {
                // Excel joins ranges of one sheet only.
                throw new COMException("Exception from HRESULT: 0x800A03EC", A1Reference.GenericError);
            }

            return new RangeClass(first.Worksheet, first.Areas.Concat(second.Areas), RangeKind.Cells);
        }
    
        /// <inheritdoc />
        public Range Intersect(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null, object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null, object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null)
        {
            var ranges = new List<RangeClass> { (RangeClass)Arg1, (RangeClass)Arg2 };
            ranges.AddRange(new[] { Arg3, Arg4, Arg5, Arg6, Arg7, Arg8, Arg9, Arg10, Arg11, Arg12, Arg13, Arg14, Arg15, Arg16, Arg17, Arg18, Arg19, Arg20, Arg21, Arg22, Arg23, Arg24, Arg25, Arg26, Arg27, Arg28, Arg29, Arg30 }.OfType<RangeClass>());
            if (ranges.Any(r => r.Worksheet != ranges[0].Worksheet))
            {
                // Excel intersects ranges of one sheet only.
                throw new COMException("Exception from HRESULT: 0x800A03EC", A1Reference.GenericError);
            }

            IEnumerable<RangeArea> shared = ranges[0].Areas;
            foreach (RangeClass range in ranges.Skip(1))
            {
                shared = shared.SelectMany(a => range.Areas.Select(b => RangeArea.Intersect(a, b))).Where(a => a.HasValue).Select(a => a.Value).ToList();
            }

            List<RangeArea> areas = shared.ToList();
            return areas.Count == 0 ? null : new RangeClass(ranges[0].Worksheet, areas, RangeKind.Cells);
        }

        /// <inheritdoc />
        public void Undo()
        {
            if (this.undoRecord == null)
            {
                throw new COMException("Exception from HRESULT: 0x800A03EC (nothing to undo)", A1Reference.GenericError);
            }

            List<KeyValuePair<(WorksheetClass Sheet, int Row, int Column), CellData>> record = this.undoRecord;
            this.undoRecord = null;
            foreach (var entry in record)
            {
                if (entry.Value == null)
                {
                    entry.Key.Sheet.CellStore.Remove((entry.Key.Row, entry.Key.Column));
                }
                else
                {
                    entry.Key.Sheet.CellStore[(entry.Key.Row, entry.Key.Column)] = entry.Value;
                }
            }
        }

        /// <inheritdoc />
        public void Quit()
        {
            this.HasQuit = true;
        }

        /// <summary>
        /// Keeps the contents of the cells a change is about to touch, so that Undo can restore
        /// them; only changes made while events are enabled (as the user's are) are kept.
        /// </summary>
        internal void RecordUndo(WorksheetClass sheet, IEnumerable<(int Row, int Column)> cells)
        {
            if (this.EnableEvents)
            {
                this.undoRecord = cells.Select(c => new KeyValuePair<(WorksheetClass Sheet, int Row, int Column), CellData>((sheet, c.Row, c.Column), sheet.GetCell(c.Row, c.Column)?.Copy())).ToList();
            }
        }

        /// <summary>
        /// Raises SheetChange when events are enabled.
        /// </summary>
        internal void OnSheetChange(WorksheetClass sheet, RangeClass target)
        {
            ((WorkbookClass)sheet.Parent).Saved = false;
            if (this.EnableEvents)
            {
                sheet.OnChange(target);
                this.SheetChange?.Invoke(sheet, target);

                // With automatic calculation Excel recalculates after a change: a sheet that holds
                // formulas is then calculated.
                if (this.Calculation == XlCalculation.xlCalculationAutomatic && sheet.CellStore.Values.Any(c => c.Formula != null))
                {
                    sheet.OnCalculate();
                    this.SheetCalculate?.Invoke(sheet);
                }
            }
        }

        /// <summary>
        /// Raises SheetSelectionChange when events are enabled.
        /// </summary>
        internal void OnSheetSelectionChange(WorksheetClass sheet, RangeClass target)
        {
            if (this.EnableEvents)
            {
                sheet.OnSelectionChange(target);
                this.SheetSelectionChange?.Invoke(sheet, target);
            }
        }

        /// <summary>
        /// Raises SheetActivate when events are enabled.
        /// </summary>
        internal void OnSheetActivate(WorksheetClass sheet)
        {
            if (this.EnableEvents)
            {
                this.SheetActivate?.Invoke(sheet);
            }
        }

        /// <summary>
        /// Raises WorkbookActivate when events are enabled.
        /// </summary>
        internal void OnWorkbookActivate(WorkbookClass workbook)
        {
            if (this.EnableEvents)
            {
                this.WorkbookActivate?.Invoke(workbook);
            }
        }

        /// <summary>
        /// Raises SheetBeforeRightClick, as a right-click on the target does, and tells whether a
        /// handler cancelled Excel's own handling.
        /// </summary>
        public bool RightClick(Range Target)
        {
            var target = (RangeClass)Target;
            bool cancel = false;
            if (this.EnableEvents)
            {
                this.SheetBeforeRightClick?.Invoke(target.Worksheet, target, ref cancel);
            }

            return cancel;
        }
    }
}
