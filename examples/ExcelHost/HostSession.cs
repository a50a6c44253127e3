using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    /// <summary>
    /// One run of the host: the Excel stand-in with one blank workbook, the loaded add-in and its
    /// ribbon, and the user's typed commands.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        private readonly TextReader input;
        private readonly TextWriter output;
        private readonly DialogResponder dialogs;
        private readonly List<Form> windows = new List<Form>();

        public HostSession(TextReader input, TextWriter output)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            this.output = output ?? throw new ArgumentNullException(nameof(output));
            this.Application = new Excel.ApplicationClass();
            this.Application.EnableEvents = true;
            this.windows.Add(new Form { Text = "Excel" });
            this.Application.Hwnd = this.windows[0].Handle.ToInt32();
            this.Application.WindowActivate += this.ShowWindow;
            this.Application.Workbooks.Add();
            this.dialogs = new DialogResponder(input, output);
        }

        public Excel.ApplicationClass Application { get; }

        public AddInBase AddIn { get; private set; }

        public HostRibbon Ribbon { get; private set; }

        /// <summary>
        /// Creates the add-in's start class over the application, starts it and loads its ribbon.
        /// </summary>
        public void Load(AddInCatalog entry)
        {
            Type startClass = entry.FindStartClass();
            this.AddIn = (AddInBase)Activator.CreateInstance(startClass, (Excel.Application)this.Application);
            this.AddIn.Start();
            IRibbonExtensibility ribbon = this.AddIn.GetRibbonExtensibility();
            if (ribbon != null)
            {
                this.Ribbon = new HostRibbon(ribbon, "Microsoft.Excel.Workbook", () => this.Application.ActiveWindow);
            }

            this.output.WriteLine("{0} started in Excel {1} ({2}).", startClass.FullName, this.Application.Version, this.Application.ActiveWorkbook.Name);
        }

        /// <summary>
        /// Reads and runs commands until the input ends or says quit.
        /// </summary>
        public void Run()
        {
            CommandLine.Run(this.input, this.output, this.Execute);
        }

        /// <summary>
        /// Shuts the add-in down, as Excel does when it closes.
        /// </summary>
        public void Dispose()
        {
            this.AddIn?.Stop();
            this.dialogs.Dispose();
            this.windows.ForEach(w => w.Dispose());
        }

        /// <summary>
        /// Gives a workbook window, as it is first activated, a native window (a form that is never
        /// shown), as Excel shows each workbook in a window of its own: the add-in's message boxes
        /// take the active window as their owner. The host subscribes before the add-in starts, so
        /// the add-in sees the native window's handle.
        /// </summary>
        private void ShowWindow(Excel.Workbook workbook, Excel.Window window)
        {
            var windowClass = (Excel.WindowClass)window;
            if (!this.windows.Any(w => w.Handle.ToInt32() == windowClass.Hwnd))
            {
                var form = new Form { Text = workbook.Name };
                this.windows.Add(form);
                windowClass.Hwnd = form.Handle.ToInt32();
            }
        }

        public void Execute(IList<string> words)
        {
            switch (words[0].ToLowerInvariant())
            {
                case "ribbon":
                    this.ShowControls(false);
                    break;
                case "press":
                    this.Ribbon.Press(this.Ribbon.Find(Argument(words, 1)) ?? throw new ArgumentException("no such control: " + words[1]));
                    break;
                case "select":
                    this.Range(Argument(words, 1)).Select();
                    break;
                case "type":
                    Excel.Range cell = this.Range(Argument(words, 1));
                    cell.Select();
                    cell.Formula = string.Join(" ", words.Skip(2));
                    break;
                case "rightclick":
                    Excel.Range target = this.Range(Argument(words, 1));
                    target.Select();
                    if (!this.Application.RightClick(target))
                    {
                        this.ShowControls(true);
                    }

                    break;
                case "key":
                    this.PressKey((Keys)new KeysConverter().ConvertFromInvariantString(Argument(words, 1)));
                    break;
                case "sheets":
                    foreach (Excel.Worksheet sheet in this.Application.ActiveWorkbook.Worksheets)
                    {
                        this.output.WriteLine("  " + sheet.Name + (((Excel._Worksheet)sheet).Visible == Excel.XlSheetVisibility.xlSheetVisible ? string.Empty : " (hidden)"));
                    }

                    break;
                case "activate":
                    ((Excel.Worksheet)this.Application.ActiveWorkbook.Worksheets[Argument(words, 1)]).Activate();
                    break;
                case "print":
                    this.Print(words.Count > 1 ? (Excel.Worksheet)this.Application.ActiveWorkbook.Worksheets[words[1]] : (Excel.Worksheet)this.Application.ActiveSheet);
                    break;
                case "autoclick":
                    this.dialogs.AutoClick = Argument(words, 1) == "off" ? null : words[1];
                    break;
                case "open":
                    Excel.Workbook opened = WorkbookFile.Open(this.Application, Argument(words, 1));
                    this.output.WriteLine("opened {0} as {1}", words[1], opened.Name);
                    break;
                case "save":
                    WorkbookFile.Save(this.Application.ActiveWorkbook, Argument(words, 1));
                    this.output.WriteLine("saved {0} as {1}", this.Application.ActiveWorkbook.Name, words[1]);
                    break;
                default:
                    this.output.WriteLine("commands: ribbon, press <id>, select <range>, type <cell> <value>, rightclick <range>, key <keys>, sheets, activate <sheet>, print [sheet], open <file>, save <file>, autoclick <button>|off, quit");
                    break;
            }
        }

        /// <summary>
        /// Shows the ribbon's controls, or the cell context menu's controls, as Office draws them
        /// after asking their callbacks.
        /// </summary>
        private void ShowControls(bool contextMenu)
        {
            foreach (HostRibbonControl control in this.Ribbon?.Controls.Where(c => c.InContextMenu == contextMenu) ?? Enumerable.Empty<HostRibbonControl>())
            {
                this.output.WriteLine("  " + this.Describe(control));
            }
        }

        private string Describe(HostRibbonControl control)
        {
            try
            {
                return this.Ribbon.Describe(control);
            }
            catch (Exception exception)
            {
                return control.Kind + " " + control.Id + " (error: " + exception.Message + ")";
            }
        }

        /// <summary>
        /// Presses a key (such as Ctrl+C) in Excel's worksheet window. Windows hands it to the
        /// keyboard hooks set on Excel's thread; Mono has none, so the host hands it to the hook of
        /// the add-in (its keyboardEvents field), as the hook's callback would, and says whether the
        /// add-in took it.
        /// </summary>
        private void PressKey(Keys keyData)
        {
            object hook = this.AddIn.GetType().GetField("keyboardEvents", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(this.AddIn)
                ?? throw new InvalidOperationException("The add-in has no keyboard hook.");
            bool taken = (bool)hook.GetType().GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(hook, new object[] { keyData });
            this.output.WriteLine(taken ? "(the add-in took {0})" : "(Excel gets {0})", new KeysConverter().ConvertToInvariantString(keyData));
        }

        private Excel.Range Range(string reference)
        {
            int bang = reference.LastIndexOf('!');
            Excel.Worksheet sheet = bang > 0
                ? (Excel.Worksheet)this.Application.ActiveWorkbook.Worksheets[reference.Substring(0, bang).Trim('\'')]
                : (Excel.Worksheet)this.Application.ActiveSheet;
            return sheet.get_Range(reference.Substring(bang + 1));
        }

        /// <summary>
        /// Prints the used range of a sheet as the grid shows it.
        /// </summary>
        private void Print(Excel.Worksheet sheet)
        {
            Excel.Range used = sheet.UsedRange;
            int firstRow = used.Row;
            int firstColumn = used.Column;
            int lastRow = firstRow + used.Rows.Count - 1;
            int lastColumn = firstColumn + used.Columns.Count - 1;
            var rows = new List<string[]>();
            rows.Add(new[] { string.Empty }.Concat(Enumerable.Range(firstColumn, lastColumn - firstColumn + 1).Select(ColumnName)).ToArray());
            for (int row = firstRow; row <= lastRow; row++)
            {
                var cells = new List<string> { row.ToString(CultureInfo.InvariantCulture) };
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    object value = ((Excel.Range)sheet.Cells[row, column]).Value2;
                    cells.Add(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
                }

                rows.Add(cells.ToArray());
            }

            int[] widths = Enumerable.Range(0, rows[0].Length).Select(i => Math.Min(24, rows.Max(r => r[i].Length))).ToArray();
            this.output.WriteLine("sheet " + sheet.Name + ":");
            foreach (string[] cells in rows)
            {
                this.output.WriteLine(string.Join(" | ", cells.Select((c, i) => (c.Length > widths[i] ? c.Substring(0, widths[i]) : c).PadRight(widths[i]))).TrimEnd());
            }
        }

        private static string ColumnName(int column)
        {
            string name = string.Empty;
            for (; column > 0; column = (column - 1) / 26)
            {
                name = (char)('A' + ((column - 1) % 26)) + name;
            }

            return name;
        }

        private static string Argument(IList<string> words, int index)
        {
            return index < words.Count ? words[index] : throw new ArgumentException("missing argument");
        }
    }
}
