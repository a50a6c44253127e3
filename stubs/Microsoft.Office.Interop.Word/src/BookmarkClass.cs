// Stand-in for a Word bookmark (Microsoft.Office.Interop.Word). Word is a host program and cannot
// run here; this class is a named span of an in-memory DocumentClass that follows the edits.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Bookmark"/>.
    /// </summary>
    public class BookmarkClass : Bookmark
    {
        private readonly DocumentClass document;

        internal BookmarkClass(DocumentClass document, string name, TrackedSpan span)
        {
            this.document = document;
            this.Name = name;
            this.Span = span;
        }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public Range Range => new RangeClass(this.document, this.Span.Start, this.Span.End);

        /// <inheritdoc />
        public int Start
        {
            get => this.Span.Start;
            set
            {
                this.Span.Start = this.document.Clamp(value);
                this.Span.End = System.Math.Max(this.Span.Start, this.Span.End);
                this.document.Saved = false;
            }
        }

        /// <inheritdoc />
        public int End
        {
            get => this.Span.End;
            set
            {
                this.Span.End = this.document.Clamp(value);
                this.Span.Start = System.Math.Min(this.Span.Start, this.Span.End);
                this.document.Saved = false;
            }
        }

        internal TrackedSpan Span { get; }

        /// <inheritdoc />
        public void Delete()
        {
            if (this.document.BookmarkList.Remove(this))
            {
                this.document.Saved = false;
            }
        }
    }
}
