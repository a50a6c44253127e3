// Stand-in for a Word range (Microsoft.Office.Interop.Word). Word is a host program and cannot run
// here; this class is a span of the text of an in-memory DocumentClass that follows the edits, and
// reads and writes the document there (its text, and the highlight colour of the text).
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Range"/>.
    /// </summary>
    public class RangeClass : Range
    {
        private readonly DocumentClass document;
        private readonly TrackedSpan span;

        internal RangeClass(DocumentClass document, int start, int end)
        {
            this.document = document;
            this.span = document.Track(start, end);
        }

        /// <inheritdoc />
        public int Start
        {
            get => this.span.Start;
            set
            {
                this.span.Start = this.document.Clamp(value);
                this.span.End = System.Math.Max(this.span.Start, this.span.End);
            }
        }

        /// <inheritdoc />
        public int End
        {
            get => this.span.End;
            set
            {
                this.span.End = this.document.Clamp(value);
                this.span.Start = System.Math.Min(this.span.Start, this.span.End);
            }
        }

        /// <inheritdoc />
        public string Text
        {
            get => this.document.Text.ToString(this.Start, this.End - this.Start);
            set
            {
                int start = this.document.Replace(this.Start, this.End, value);
                this.span.Start = start;
                this.span.End = start + (value ?? string.Empty).Length;
            }
        }

        /// <inheritdoc />
        public Range Duplicate => new RangeClass(this.document, this.Start, this.End);

        /// <inheritdoc />
        public Document Document => this.document;

        /// <inheritdoc />
        public WdStoryType StoryType => WdStoryType.wdMainTextStory;

        /// <inheritdoc />
        public Bookmarks Bookmarks => new BookmarksClass(this.document, this.span);

        /// <inheritdoc />
        public ContentControls ContentControls => new ContentControlsClass(this.document, this.span);

        /// <inheritdoc />
        public ContentControl ParentContentControl => this.document.ContentControlList
            .Where(c => c.Span.Start <= this.Start && this.End <= c.Span.End)
            .OrderBy(c => c.Span.End - c.Span.Start)
            .FirstOrDefault();

        /// <inheritdoc />
        public WdColorIndex HighlightColorIndex
        {
            get => this.document.GetHighlight(this.Start, this.End);
            set => this.document.SetHighlight(this.Start, this.End, value);
        }

        /// <inheritdoc />
        public Paragraphs Paragraphs => new ParagraphsClass(this.document, this.span);

        /// <inheritdoc />
        public Tables Tables => new TablesClass(this.document, this.span);

        /// <inheritdoc />
        public Editors Editors => new EditorsClass(this.document, this.span);

        /// <inheritdoc />
        public ParagraphFormat ParagraphFormat => new ParagraphFormatClass(this.document, this.span);

        /// <inheritdoc />
        public Font Font => new FontClass(this.document, this.span);

        /// <inheritdoc />
        public void InsertFile(string FileName)
        {
            int start = this.document.Replace(this.Start, this.End, string.Empty);
            int position = start;
            var marks = new BookmarkMarks();
            // The file is read with the Open XML SDK here, so only a Word package such as .docx
            // can be inserted, unlike Word, which also inserts other formats it can open (such as
            // .rtf or plain text).
            using (var package = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(FileName, false))
            {
                foreach (DocumentFormat.OpenXml.OpenXmlElement element in package.MainDocumentPart.Document.Body.Elements())
                {
                    if (element is DocumentFormat.OpenXml.Wordprocessing.Paragraph paragraph)
                    {
                        // Only the plain text of each paragraph goes in here, followed by a
                        // paragraph mark, unlike Word, which also brings the file's character and
                        // paragraph formatting. Table cells are likewise reduced to their
                        // paragraph texts, and other body elements add no text, only their
                        // bookmarks.
                        string text = paragraph.InnerText + "\r";
                        this.document.Replace(position, position, text);
                        marks.Read(paragraph, position);
                        position += text.Length;
                    }
                    else if (element is DocumentFormat.OpenXml.Wordprocessing.Table table)
                    {
                        var cells = table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>()
                            .Select(row => (System.Collections.Generic.IList<string>)row.Elements<DocumentFormat.OpenXml.Wordprocessing.TableCell>()
                                .Select(cell => string.Join("\r", cell.Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Select(p => p.InnerText)))
                                .ToList())
                            .ToList();
                        marks.Read(table, position);
                        position = this.document.AddTable(position, cells).End;
                    }
                    else
                    {
                        marks.Read(element, position);
                    }
                }
            }

            // As in Word, the bookmarks of the file come with its text.
            foreach ((string name, int markStart, int markEnd) in marks.Bookmarks)
            {
                this.document.BookmarkList.RemoveAll(b => string.Equals(b.Name, name, System.StringComparison.OrdinalIgnoreCase));
                this.document.BookmarkList.Add(new BookmarkClass(this.document, name, this.document.Track(markStart, markEnd)));
            }

            this.span.Start = start;
            this.span.End = position;
        }

        /// <inheritdoc />
        public void InsertParagraphBefore()
        {
            int start = this.Start, end = this.End;
            this.document.Replace(start, start, "\r");
            this.span.Start = start;
            this.span.End = end + 1;
        }

        /// <inheritdoc />
        public int Move(object Unit, object Count)
        {
            int units = OptionalArgument.IsGiven(Count) ? System.Convert.ToInt32(Count, System.Globalization.CultureInfo.InvariantCulture) : 1;
            int position = this.document.Step(units > 0 ? this.End : this.Start, Unit, units, out int moved);
            this.span.Start = position;
            this.span.End = position;
            return moved;
        }

        /// <inheritdoc />
        public int MoveStart(object Unit, object Count)
        {
            this.Start = this.document.Step(this.Start, Unit, Count, out int moved);
            return moved;
        }

        /// <inheritdoc />
        public int MoveEnd(object Unit, object Count)
        {
            this.End = this.document.Step(this.End, Unit, Count, out int moved);
            return moved;
        }

        /// <inheritdoc />
        public void Collapse(object Direction)
        {
            Collapse(this.span, Direction);
        }

        /// <inheritdoc />
        public void Select()
        {
            this.document.Selection.SetRange(this.Start, this.End);
        }

        /// <inheritdoc />
        public bool InRange(Range Range)
        {
            return Range is RangeClass other && other.document == this.document && this.Start >= other.Start && this.End <= other.End;
        }

        /// <summary>
        /// Collapses a span to its start or end.
        /// </summary>
        internal static void Collapse(TrackedSpan span, object direction)
        {
            bool toEnd = OptionalArgument.IsGiven(direction) && (WdCollapseDirection)System.Convert.ToInt32(direction, System.Globalization.CultureInfo.InvariantCulture) == WdCollapseDirection.wdCollapseEnd;
            if (toEnd)
            {
                span.Start = span.End;
            }
            else
            {
                span.End = span.Start;
            }
        }
    }
}
