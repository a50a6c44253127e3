// Stand-in for the content controls of a Word document or range (Microsoft.Office.Interop.Word).
// Word is a host program and cannot run here; this class reads the content controls of an
// in-memory DocumentClass, all of them or those overlapping a span, in document order, when it is
// asked.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="ContentControls"/>.
    /// </summary>
    public class ContentControlsClass : ContentControls
    {
        private readonly DocumentClass document;
        private readonly TrackedSpan scope;

        internal ContentControlsClass(DocumentClass document, TrackedSpan scope)
        {
            this.document = document;
            this.scope = scope;
        }

        /// <inheritdoc />
        public int Count => this.Items().Count;

        /// <inheritdoc />
        public ContentControl Add(WdContentControlType Type, ref object Range)
        {
            var range = (Range)Range;
            return this.document.AddContentControl(range.Start, range.End);
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.Items().GetEnumerator();
        }

        private List<ContentControlClass> Items()
        {
            return this.document.ContentControlList
                .Where(c => this.scope == null || DocumentClass.Overlaps(c.Span.Start, c.Span.End, this.scope.Start, this.scope.End))
                .OrderBy(c => c.Span.Start)
                .ThenByDescending(c => c.Span.End)
                .ToList();
        }
    }
}
