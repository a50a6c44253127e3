// Stand-in for a Word content control (Microsoft.Office.Interop.Word). Word is a host program and
// cannot run here; this class is a tagged span of an in-memory DocumentClass that follows the
// edits.
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="ContentControl"/>.
    /// </summary>
    public class ContentControlClass : ContentControl
    {
        private readonly DocumentClass document;
        private string tag;
        private string title;
        private bool lockContents;
        private bool lockContentControl;

        internal ContentControlClass(DocumentClass document, string id, TrackedSpan span)
        {
            this.document = document;
            this.ID = id;
            this.Span = span;
        }

        /// <inheritdoc />
        public string ID { get; }

        /// <inheritdoc />
        public Range Range => new RangeClass(this.document, this.Span.Start, this.Span.End);

        /// <inheritdoc />
        public string Tag
        {
            get => this.tag;
            set => this.Change(ref this.tag, value);
        }

        /// <inheritdoc />
        public string Title
        {
            get => this.title;
            set => this.Change(ref this.title, value);
        }

        /// <inheritdoc />
        public bool LockContents
        {
            get => this.lockContents;
            set => this.Change(ref this.lockContents, value);
        }

        /// <inheritdoc />
        public bool LockContentControl
        {
            get => this.lockContentControl;
            set => this.Change(ref this.lockContentControl, value);
        }

        /// <inheritdoc />
        public ContentControl ParentContentControl => this.document.ContentControlList
            .Where(c => c != this && c.Span.Start <= this.Span.Start && this.Span.End <= c.Span.End && (c.Span.End - c.Span.Start) > (this.Span.End - this.Span.Start))
            .OrderBy(c => c.Span.End - c.Span.Start)
            .FirstOrDefault();

        internal TrackedSpan Span { get; }

        /// <inheritdoc />
        public void Delete(bool DeleteContents = false)
        {
            // Unlike Word, which raises an error when deleting a control whose LockContentControl
            // is set, this stub removes the control whatever its lock flags are.
            this.document.ContentControlList.Remove(this);
            if (DeleteContents)
            {
                this.document.Replace(this.Span.Start, this.Span.End, string.Empty);
            }

            this.document.Saved = false;
        }

        private void Change<T>(ref T field, T value)
        {
            field = value;
            this.document.Saved = false;
        }
    }
}
