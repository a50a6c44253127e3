// Stand-in for a Word document (Microsoft.Office.Interop.Word). Word is a host program and cannot
// run here; this class keeps a document in memory: its text (paragraphs end with '\r', table cells
// and rows with "\r\a"), the spans that follow the edits (ranges, the selection, bookmarks, content
// controls, editors, table cells, hidden and highlighted text), tables, paragraph settings and
// custom XML parts.
// There is no rendering and no undo. Tables and content controls are added with AddTable and
// AddContentControl, for the Word calls that insert them (Range.InsertFile, ContentControls.Add).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Document"/>.
    /// </summary>
    public class DocumentClass : Document
    {
        private readonly List<WeakReference<TrackedSpan>> spans = new List<WeakReference<TrackedSpan>>();
        private int lastContentControlId;

        internal DocumentClass(ApplicationClass application, string name)
        {
            this.ApplicationClass = application;
            this.Name = name;
            this.Selection = new SelectionClass(this);
            this.ActiveWindow = new WindowClass(this);
        }

        /// <inheritdoc />
        public Application Application => this.ApplicationClass;

        /// <inheritdoc />
        public Window ActiveWindow { get; }

        /// <inheritdoc />
        public Bookmarks Bookmarks => new BookmarksClass(this, null);

        /// <inheritdoc />
        public ContentControls ContentControls => new ContentControlsClass(this, null);

        /// <inheritdoc />
        public Range Content => new RangeClass(this, 0, this.Text.Length);

        /// <inheritdoc />
        public Characters Characters => new CharactersClass(this);

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public string FullName => this.Name;

        /// <inheritdoc />
        public bool Saved { get; set; } = true;

        /// <inheritdoc />
        public bool TrackRevisions { get; set; }

        /// <inheritdoc />
        public bool ShowRevisions { get; set; } = true;

        /// <inheritdoc />
        public WdProtectionType ProtectionType { get; internal set; } = WdProtectionType.wdNoProtection;

        /// <summary>
        /// Gets the text of the document; it always ends with the final paragraph mark.
        /// </summary>
        internal StringBuilder Text { get; } = new StringBuilder("\r");

        internal ApplicationClass ApplicationClass { get; }

        internal SelectionClass Selection { get; }

        /// <summary>
        /// Gets or sets a value indicating whether hidden bookmarks are shown.
        /// </summary>
        internal bool ShowHiddenBookmarks { get; set; }

        internal List<BookmarkClass> BookmarkList { get; } = new List<BookmarkClass>();

        internal List<ContentControlClass> ContentControlList { get; } = new List<ContentControlClass>();

        internal List<EditorClass> EditorList { get; } = new List<EditorClass>();

        internal List<TableClass> TableList { get; } = new List<TableClass>();

        /// <summary>
        /// Gets the paragraph settings, kept on the paragraph marks.
        /// </summary>
        internal List<ParagraphSettings> ParagraphSettingsList { get; } = new List<ParagraphSettings>();

        /// <summary>
        /// Gets the spans of hidden text.
        /// </summary>
        internal List<TrackedSpan> HiddenSpans { get; } = new List<TrackedSpan>();

        /// <summary>
        /// Gets the spans of highlighted text, each with its colour; they do not overlap.
        /// </summary>
        internal List<(TrackedSpan Span, WdColorIndex Color)> HighlightSpans { get; } = new List<(TrackedSpan Span, WdColorIndex Color)>();

        /// <inheritdoc />
        public event DocumentEvents2_ContentControlAfterAddEventHandler ContentControlAfterAdd;

        /// <summary>
        /// Occurs after the document has closed.
        /// </summary>
        internal event EventHandler Closed;

        /// <inheritdoc />
        public void Protect(WdProtectionType Type, ref object NoReset, ref object Password, ref object UseIRM, ref object EnforceStyleLock)
        {
            this.ProtectionType = Type;
        }

        /// <inheritdoc />
        public Microsoft.Office.Core.CustomXMLParts CustomXMLParts { get; } = new Microsoft.Office.Core.CustomXMLPartsClass();

        /// <inheritdoc />
        public void Unprotect(ref object Password)
        {
            this.ProtectionType = WdProtectionType.wdNoProtection;
        }

        /// <inheritdoc />
        public void UndoClear()
        {
            // The stand-in keeps no undo list: there is nothing to clear.
        }

        /// <inheritdoc />
        public void Save()
        {
            if (!this.ApplicationClass.OnDocumentBeforeSave(this, false))
            {
                this.Saved = true;
            }
        }

        /// <inheritdoc />
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            if (this.ApplicationClass.OnDocumentBeforeClose(this))
            {
                return;
            }

            this.ApplicationClass.DocumentsClass.Remove(this);
            this.Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public void Activate()
        {
            this.ApplicationClass.ActiveDocumentClass = this;
        }

        /// <summary>
        /// Registers a span so that it follows the edits; the span is held weakly.
        /// </summary>
        internal TrackedSpan Track(int start, int end)
        {
            var span = new TrackedSpan(this.Clamp(Math.Min(start, end)), this.Clamp(Math.Max(start, end)));
            this.spans.Add(new WeakReference<TrackedSpan>(span));
            return span;
        }

        /// <summary>
        /// Gets a position inside the text.
        /// </summary>
        internal int Clamp(int position)
        {
            return Math.Max(0, Math.Min(position, this.Text.Length));
        }

        /// <summary>
        /// Replaces the text between two positions; the final paragraph mark always stays.
        /// </summary>
        /// <returns>The start of the new text.</returns>
        internal int Replace(int start, int end, string text)
        {
            end = Math.Min(this.Clamp(end), this.Text.Length - 1);
            start = Math.Min(this.Clamp(start), end);
            text = text ?? string.Empty;

            // As in Word, bookmarks, content controls, editors and tables whose whole text is deleted go with it.
            if (end > start)
            {
                bool Deleted(TrackedSpan span) => span.Start < span.End && start <= span.Start && span.End <= end;
                this.BookmarkList.RemoveAll(b => Deleted(b.Span));
                this.ContentControlList.RemoveAll(c => Deleted(c.Span));
                this.EditorList.RemoveAll(e => Deleted(e.Span));
                this.HiddenSpans.RemoveAll(Deleted);
                this.TableList.RemoveAll(t => t.Start < t.End && start <= t.Start && t.End <= end);
            }

            this.Text.Remove(start, end - start).Insert(start, text);
            this.spans.RemoveAll(reference => !reference.TryGetTarget(out _));
            foreach (WeakReference<TrackedSpan> reference in this.spans)
            {
                if (reference.TryGetTarget(out TrackedSpan span))
                {
                    span.Adjust(start, end, text.Length);
                }
            }

            this.ParagraphSettingsList.RemoveAll(s => !this.IsParagraphMark(s.Mark.Start) || s.Mark.End != s.Mark.Start + 1);
            this.Saved = false;
            return start;
        }

        /// <summary>
        /// Gets the highlight colour of the text between two positions (of the character at the
        /// start when they are the same); as in Word, 9999999 (wdUndefined) when it has more than one.
        /// </summary>
        internal WdColorIndex GetHighlight(int start, int end)
        {
            WdColorIndex At(int position) => this.HighlightSpans.FirstOrDefault(h => h.Span.Start <= position && position < h.Span.End).Color;
            WdColorIndex color = At(start);
            for (int position = start + 1; position < end; position++)
            {
                if (At(position) != color)
                {
                    return (WdColorIndex)9999999;
                }
            }

            return color;
        }

        /// <summary>
        /// Highlights the text between two positions in a colour, or takes its highlight off.
        /// </summary>
        internal void SetHighlight(int start, int end, WdColorIndex color)
        {
            // The parts of highlighted spans outside the text keep their colour.
            foreach ((TrackedSpan Span, WdColorIndex Color) highlight in this.HighlightSpans.Where(h => h.Span.Start < end && start < h.Span.End).ToList())
            {
                this.HighlightSpans.Remove(highlight);
                if (highlight.Span.Start < start)
                {
                    this.HighlightSpans.Add((this.Track(highlight.Span.Start, start), highlight.Color));
                }

                if (end < highlight.Span.End)
                {
                    this.HighlightSpans.Add((this.Track(end, highlight.Span.End), highlight.Color));
                }
            }

            if (color != WdColorIndex.wdNoHighlight && start < end)
            {
                this.HighlightSpans.Add((this.Track(start, end), color));
            }

            this.Saved = false;
        }

        /// <summary>
        /// Gets the paragraphs, each from its first character up to and including its paragraph mark.
        /// </summary>
        internal IEnumerable<(int Start, int End)> ParagraphSpans()
        {
            int start = 0;
            for (int i = 0; i < this.Text.Length; i++)
            {
                if (this.Text[i] == '\r')
                {
                    int end = i + 1 < this.Text.Length && this.Text[i + 1] == '\a' ? i + 2 : i + 1;
                    yield return (start, end);
                    start = end;
                    i = end - 1;
                }
            }
        }

        internal bool IsParagraphMark(int position)
        {
            return position >= 0 && position < this.Text.Length && this.Text[position] == '\r';
        }

        /// <summary>
        /// Moves a position by units.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="unit">The <see cref="WdUnits"/>; characters when left out.</param>
        /// <param name="count">The number of units, negative to move back; 1 when left out.</param>
        /// <param name="moved">The number of units moved.</param>
        /// <returns>The new position.</returns>
        internal int Step(int position, object unit, object count, out int moved)
        {
            int units = OptionalArgument.IsGiven(count) ? Convert.ToInt32(count, System.Globalization.CultureInfo.InvariantCulture) : 1;
            WdUnits kind = OptionalArgument.IsGiven(unit) ? (WdUnits)Convert.ToInt32(unit, System.Globalization.CultureInfo.InvariantCulture) : WdUnits.wdCharacter;
            moved = 0;
            switch (kind)
            {
                case WdUnits.wdCharacter:
                    int target = this.Clamp(position + units);
                    moved = target - position;
                    return target;
                case WdUnits.wdWord:
                    while (moved != units)
                    {
                        int next = units > 0 ? this.NextWordStart(position) : this.PreviousWordStart(position);
                        if (next == position)
                        {
                            break;
                        }

                        position = next;
                        moved += Math.Sign(units);
                    }

                    return position;
                default:
                    throw new ArgumentOutOfRangeException(nameof(unit));
            }
        }

        /// <summary>
        /// Adds a table at a position: each row's cells end with "\r\a", and so does each row.
        /// </summary>
        internal TableClass AddTable(int position, IList<IList<string>> cells)
        {
            var text = new StringBuilder();
            foreach (IList<string> row in cells)
            {
                foreach (string cell in row)
                {
                    text.Append(cell).Append("\r\a");
                }

                text.Append("\r\a");
            }

            position = this.Replace(position, position, text.ToString());
            var table = new TableClass(this);
            foreach (IList<string> row in cells)
            {
                var cellSpans = new List<TrackedSpan>();
                foreach (string cell in row)
                {
                    cellSpans.Add(this.Track(position, position + cell.Length + 2));
                    position += cell.Length + 2;
                }

                table.RowList.Add((cellSpans, this.Track(position, position + 2)));
                position += 2;
            }

            this.TableList.Add(table);
            return table;
        }

        /// <summary>
        /// Adds a content control over a span of the text.
        /// </summary>
        internal ContentControlClass AddContentControl(int start, int end)
        {
            var control = new ContentControlClass(this, (++this.lastContentControlId).ToString(System.Globalization.CultureInfo.InvariantCulture), this.Track(start, end));
            this.ContentControlList.Add(control);
            this.Saved = false;
            this.ContentControlAfterAdd?.Invoke(control, false);
            return control;
        }

        /// <summary>
        /// Tells whether two spans overlap; an empty span overlaps the spans that hold its position.
        /// </summary>
        internal static bool Overlaps(int start1, int end1, int start2, int end2)
        {
            if (start1 == end1 || start2 == end2)
            {
                return start1 <= end2 && start2 <= end1;
            }

            return start1 < end2 && start2 < end1;
        }

        /// <summary>
        /// Gets the start of the next word: a word is a run of letters and digits, a punctuation
        /// character or a paragraph mark, with the spaces after it.
        /// </summary>
        private int NextWordStart(int position)
        {
            int length = this.Text.Length;
            if (position >= length)
            {
                return length;
            }

            char c = this.Text[position];
            if (char.IsLetterOrDigit(c))
            {
                while (position < length && char.IsLetterOrDigit(this.Text[position]))
                {
                    position++;
                }
            }
            else if (c == '\r')
            {
                return position + 1 < length && this.Text[position + 1] == '\a' ? position + 2 : position + 1;
            }
            else if (!IsSpace(c))
            {
                position++;
            }

            while (position < length && IsSpace(this.Text[position]))
            {
                position++;
            }

            return position;
        }

        private int PreviousWordStart(int position)
        {
            int previous = 0;
            for (int start = 0; start < position;)
            {
                previous = start;
                int next = this.NextWordStart(start);
                if (next == start)
                {
                    break;
                }

                start = next;
            }

            return previous;
        }

        private static bool IsSpace(char c)
        {
            return c == ' ' || c == '\t' || c == '\u00A0';
        }
    }
}
