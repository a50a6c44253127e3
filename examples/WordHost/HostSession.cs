/*
 * Drives an add-in inside a Word application from typed commands. The constructor creates the
 * application with one blank document, so an active document exists before Load creates the
 * add-in's start class, starts it and wraps its ribbon. Run passes each command line to Execute,
 * which acts on the document that is active when the command begins and reports on the output.
 * Print and Select show character positions in the same form that select accepts. Dispose stops
 * the add-in if one was loaded and releases the dialog responder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ExcelHost;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Word = Microsoft.Office.Interop.Word;

namespace WordHost
{
    /// <summary>
    /// One run of the host: the Word stand-in with one blank document, the loaded add-in and its
    /// ribbon, and the user's typed commands.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        private readonly TextReader input;
        private readonly TextWriter output;
        private readonly DialogResponder dialogs;

        public HostSession(TextReader input, TextWriter output)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            this.output = output ?? throw new ArgumentNullException(nameof(output));
            this.Application = new Word.ApplicationClass();
            this.Application.Documents.Add();
            this.dialogs = new DialogResponder(input, output);
        }

        public Word.ApplicationClass Application { get; }

        public AddInBase AddIn { get; private set; }

        public HostRibbon Ribbon { get; private set; }

        /// <summary>
        /// Creates the add-in's start class over the application, starts it and loads its ribbon.
        /// </summary>
        public void Load(AddInCatalog entry)
        {
            Type startClass = entry.FindStartClass();
            // The start class must have a constructor that takes the Word application; the
            // instance is cast to AddInBase and started before its ribbon is asked for.
            this.AddIn = (AddInBase)Activator.CreateInstance(startClass, (Word.Application)this.Application);
            this.AddIn.Start();
            IRibbonExtensibility ribbon = this.AddIn.GetRibbonExtensibility();
            if (ribbon != null)
            {
                // The window is read through the delegate each time the ribbon needs it, so it
                // follows whichever window is active then. With no ribbon extensibility, Ribbon
                // stays null and ribbon and menu print nothing.
                this.Ribbon = new HostRibbon(ribbon, "Microsoft.Word.Document", () => this.Application.ActiveWindow);
            }

            this.output.WriteLine("{0} started in Word {1} ({2}).", startClass.FullName, this.Application.Version, this.Application.ActiveDocument.Name);
        }

        /// <summary>
        /// Reads and runs commands until the input ends or says quit.
        /// </summary>
        public void Run()
        {
            CommandLine.Run(this.input, this.output, this.Execute);
        }

        /// <summary>
        /// Shuts the add-in down, as Word does when it closes.
        /// </summary>
        public void Dispose()
        {
            this.AddIn?.Stop();
            this.dialogs.Dispose();
        }

        public void Execute(IList<string> words)
        {
            // Read once per command, so save writes and names the document that was active when
            // the command started.
            Word.Document document = this.Application.ActiveDocument;
            // The command word is matched case-insensitively.
            switch (words[0].ToLowerInvariant())
            {
                case "ribbon":
                case "menu":
                    this.ShowControls(words[0] == "menu");
                    break;
                case "press":
                    // An id with no matching control raises an ArgumentException naming it.
                    this.Ribbon.Press(this.Ribbon.Find(Argument(words, 1)) ?? throw new ArgumentException("no such control: " + words[1]));
                    break;
                case "select":
                    this.Select(document, words);
                    break;
                case "type":
                    Word.Range typed = this.Application.Selection.Range;
                    // The words are rejoined with single spaces and a paragraph mark is added,
                    // replacing the selection; the cursor then collapses to the end of the typed
                    // text.
                    typed.Text = string.Join(" ", words.Skip(1)) + "\r";
                    this.Application.Selection.SetRange(typed.End, typed.End);
                    break;
                case "print":
                    this.Print(document);
                    break;
                case "autoclick":
                    // "off" clears the automatic button; any other word is set as it stands.
                    this.dialogs.AutoClick = Argument(words, 1) == "off" ? null : words[1];
                    break;
                case "open":
                    Word.Document opened = DocumentFile.Open(this.Application, Argument(words, 1));
                    this.output.WriteLine("opened {0} as {1}", words[1], opened.Name);
                    break;
                case "save":
                    DocumentFile.Save(document, Argument(words, 1));
                    this.output.WriteLine("saved {0} as {1}", document.Name, words[1]);
                    break;
                default:
                    this.output.WriteLine("commands: ribbon, menu, press <id>, select <start> <end> | select <text>, type <text>, print, open <file.docx>, save <file.docx>, autoclick <button>|off, quit");
                    break;
            }
        }

        /// <summary>
        /// Selects the text between two positions (as print shows them), or the first occurrence
        /// of a text.
        /// </summary>
        private void Select(Word.Document document, IList<string> words)
        {
            // Read first, so a command with no argument fails with "missing argument".
            string target = Argument(words, 1);
            // Exactly two integer arguments are positions; anything else, such as select 3 apples,
            // is searched for as text after rejoining the words with single spaces.
            if (words.Count == 3 && int.TryParse(words[1], out int start) && int.TryParse(words[2], out int end))
            {
                this.Application.Selection.SetRange(start, end);
            }
            else
            {
                // Ordinal search finds the first occurrence only: in text "a b a b", select a b
                // selects 0-3.
                int found = document.Content.Text.IndexOf(string.Join(" ", words.Skip(1)), StringComparison.Ordinal);
                if (found < 0)
                {
                    throw new ArgumentException("no such text: " + target);
                }

                this.Application.Selection.SetRange(found, found + string.Join(" ", words.Skip(1)).Length);
            }

            Word.Range selected = this.Application.Selection.Range;
            this.output.WriteLine("selected [{0}-{1}] \"{2}\"", selected.Start, selected.End, Visible(selected.Text));
        }

        /// <summary>
        /// Shows the ribbon's controls, or the text context menu's controls, as Word draws them
        /// after asking their callbacks.
        /// </summary>
        private void ShowControls(bool contextMenu)
        {
            // With no ribbon loaded the list is empty; menu lists the context-menu controls and
            // ribbon lists the rest.
            foreach (HostRibbonControl control in this.Ribbon?.Controls.Where(c => c.InContextMenu == contextMenu) ?? Enumerable.Empty<HostRibbonControl>())
            {
                this.output.WriteLine("  " + this.Describe(control));
            }
        }

        private string Describe(HostRibbonControl control)
        {
            try
            {
                // A failing callback is reported beside the control's kind and id, so one bad
                // control does not stop the listing.
                return this.Ribbon.Describe(control);
            }
            catch (Exception exception)
            {
                return control.Kind + " " + control.Id + " (error: " + exception.Message + ")";
            }
        }

        /// <summary>
        /// Prints the document as it reads: each paragraph with its character positions, each table
        /// as a grid; then its bookmarks (the hidden ones too, as the designer's markup is), highlighted
        /// text, content controls and custom XML parts.
        /// </summary>
        private void Print(Word.Document document)
        {
            this.output.WriteLine("document {0}:", document.Name);
            List<Word.Table> tables = document.Content.Tables.Cast<Word.Table>().ToList();
            foreach (Word.Paragraph paragraph in document.Content.Paragraphs)
            {
                Word.Range range = paragraph.Range;
                // A table prints once, at its first paragraph, numbered from 1 in document order;
                // its other paragraphs are skipped.
                Word.Table table = tables.FirstOrDefault(t => t.Range.Start <= range.Start && range.Start < t.Range.End);
                if (table == null)
                {
                    // TrimEnd hides the paragraph mark in the text, while the printed range still
                    // spans it.
                    this.output.WriteLine("  [{0}-{1}] {2}", range.Start, range.End, Visible(range.Text.TrimEnd('\r')));
                }
                else if (table.Range.Start == range.Start)
                {
                    this.PrintTable(tables.IndexOf(table) + 1, table);
                }
            }

            Word.Range selection = this.Application.Selection.Range;
            this.output.WriteLine("selection [{0}-{1}]", selection.Start, selection.End);
            this.output.WriteLine("bookmarks:");
            Word.Bookmarks bookmarks = document.Bookmarks;
            bool hidden = bookmarks.ShowHidden;
            bookmarks.ShowHidden = true;
            // Bookmarks are copied to a list before the loop, and ShowHidden is restored
            // afterwards.
            foreach (Word.Bookmark bookmark in bookmarks.Cast<Word.Bookmark>().ToList())
            {
                // A bookmark that spans exactly a table's range is shown by that table's number
                // instead of its text.
                Word.Table table = tables.FirstOrDefault(t => t.Range.Start == bookmark.Start && t.Range.End == bookmark.End);
                string what = table != null ? "table " + (tables.IndexOf(table) + 1) : "\"" + Visible(bookmark.Range.Text) + "\"";
                this.output.WriteLine("  {0} [{1}-{2}] {3}", bookmark.Name, bookmark.Start, bookmark.End, what);
            }

            bookmarks.ShowHidden = hidden;

            List<string> highlights = Highlights(document).ToList();
            if (highlights.Count > 0)
            {
                this.output.WriteLine("highlights:");
                highlights.ForEach(line => this.output.WriteLine("  " + line));
            }

            if (document.ContentControls.Count > 0)
            {
                this.output.WriteLine("content controls:");
                foreach (Word.ContentControl control in document.ContentControls)
                {
                    this.output.WriteLine("  {0} [{1}-{2}] tag \"{3}\" title \"{4}\"", control.ID, control.Range.Start, control.Range.End, control.Tag, control.Title);
                }
            }

            if (document.CustomXMLParts.Count > 0)
            {
                this.output.WriteLine("custom XML parts:");
                foreach (CustomXMLPart part in document.CustomXMLParts)
                {
                    this.output.WriteLine("  " + Shorten(part.XML));
                }
            }
        }

        /// <summary>
        /// Gets the runs of highlighted text, each with its colour, as Word shows the colour of each
        /// character.
        /// </summary>
        private static IEnumerable<string> Highlights(Word.Document document)
        {
            // One range is moved over the text a character at a time; the scan runs lazily, only
            // as the caller enumerates.
            Word.Range character = document.Content;
            int length = character.End;
            int start = 0;
            Word.WdColorIndex color = Word.WdColorIndex.wdNoHighlight;
            // Position reaches length with no highlight as a sentinel, so a run that lasts to the
            // end is still closed. Example: in six characters with 2-4 yellow, the colour changes
            // at 2 (start = 2) and at 5, giving [2-5].
            for (int position = 0; position <= length; position++)
            {
                Word.WdColorIndex next = Word.WdColorIndex.wdNoHighlight;
                if (position < length)
                {
                    character.Start = position;
                    character.End = position + 1;
                    next = character.HighlightColorIndex;
                }

                if (next != color)
                {
                    // A change from no highlight only starts a run; a change from a colour closes
                    // one, and a change straight between two colours does both.
                    if (color != Word.WdColorIndex.wdNoHighlight)
                    {
                        character.Start = start;
                        character.End = position;
                        yield return string.Format(CultureInfo.InvariantCulture, "[{0}-{1}] {2} \"{3}\"", start, position, color, Visible(character.Text));
                    }

                    start = position;
                    color = next;
                }
            }
        }

        private void PrintTable(int number, Word.Table table)
        {
            Word.Range range = table.Range;
            var rows = table.Rows.Cast<Word.Row>()
                .Select(row => row.Cells.Cast<Word.Cell>().Select(cell => Visible(DocumentFile.CellText(cell.Range))).ToArray())
                .ToList();
            // Rows may differ in length: columns is the length of the longest row, and zero rows
            // give zero columns.
            int columns = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
            // Each column is as wide as its widest cell, but at most 24 characters.
            int[] widths = Enumerable.Range(0, columns).Select(i => Math.Min(24, rows.Max(r => i < r.Length ? r[i].Length : 0))).ToArray();
            this.output.WriteLine("  [{0}-{1}] table {2}, {3} x {4}:", range.Start, range.End, number, rows.Count, columns);
            foreach (string[] cells in rows)
            {
                // Each cell is cut to its column width and padded to it, so "hello" at width 8
                // becomes "hello   "; trailing spaces of the line are trimmed.
                this.output.WriteLine("    " + string.Join(" | ", cells.Select((c, i) => (c.Length > widths[i] ? c.Substring(0, widths[i]) : c).PadRight(widths[i]))).TrimEnd());
            }
        }

        /// <summary>
        /// Shows the marks of a text: paragraph marks as ¶, end-of-cell marks as ¤.
        /// </summary>
        private static string Visible(string text)
        {
            // \r\a is replaced first, so an end-of-cell mark shows as one ¤ rather than ¶ and ¤.
            return (text ?? string.Empty).Replace("\r\a", "\u00A4").Replace("\r", "\u00B6").Replace("\a", "\u00A4");
        }

        private static string Shorten(string text)
        {
            text = (text ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
            // Line breaks become spaces, and longer texts are cut to 97 characters plus "...", so
            // the result is at most 100.
            return text.Length > 100 ? text.Substring(0, 97) + "..." : text;
        }

        private static string Argument(IList<string> words, int index)
        {
            // A missing argument raises ArgumentException rather than an index error.
            return index < words.Count ? words[index] : throw new ArgumentException("missing argument");
        }
    }
}
