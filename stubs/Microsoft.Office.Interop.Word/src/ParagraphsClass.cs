// Stand-in for the paragraphs of a Word range (Microsoft.Office.Interop.Word). Word is a host
// program and cannot run here; this class reads the paragraphs of an in-memory DocumentClass that
// overlap a span, when it is asked.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Paragraphs"/>.
    /// </summary>
    public class ParagraphsClass : Paragraphs
    {
        private readonly DocumentClass document;
        private readonly TrackedSpan scope;

        internal ParagraphsClass(DocumentClass document, TrackedSpan scope)
        {
            this.document = document;
            this.scope = scope;
        }

        /// <inheritdoc />
        public int Count => this.Items().Count;

        /// <inheritdoc />
        public Paragraph this[int Index] => this.Items()[Index - 1];

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.Items().GetEnumerator();
        }

        private List<Paragraph> Items()
        {
            return this.document.ParagraphSpans()
                .Where(p => p.Start < this.scope.End && this.scope.Start < p.End || (p.Start <= this.scope.Start && this.scope.Start < p.End))
                .Select(p => (Paragraph)new ParagraphClass(this.document, p.Start, p.End))
                .ToList();
        }
    }
}
