// Stand-in for the character formatting of a Word range (Microsoft.Office.Interop.Word). Word is a
// host program and cannot run here; this class reads and writes the hidden text of an in-memory
// DocumentClass, the one character format the code sets.
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The character formatting of a range of an in-memory document.
    /// </summary>
    public class FontClass : Font
    {
        private readonly DocumentClass document;
        private readonly TrackedSpan span;

        internal FontClass(DocumentClass document, TrackedSpan span)
        {
            this.document = document;
            this.span = span;
        }

        /// <inheritdoc />
        public int Hidden
        {
            get
            {
                int start = this.span.Start, end = this.span.End;
                return end > start && Enumerable.Range(start, end - start).All(p => this.document.HiddenSpans.Any(h => h.Start <= p && p < h.End)) ? 1 : 0;
            }

            set
            {
                int start = this.span.Start, end = this.span.End;
                if (value != 0)
                {
                    this.document.HiddenSpans.Add(this.document.Track(start, end));
                }
                else
                {
                    // Parts of hidden spans outside the range stay hidden.
                    foreach (TrackedSpan hidden in this.document.HiddenSpans.Where(h => DocumentClass.Overlaps(h.Start, h.End, start, end)).ToList())
                    {
                        this.document.HiddenSpans.Remove(hidden);
                        if (hidden.Start < start)
                        {
                            this.document.HiddenSpans.Add(this.document.Track(hidden.Start, start));
                        }

                        if (end < hidden.End)
                        {
                            this.document.HiddenSpans.Add(this.document.Track(end, hidden.End));
                        }
                    }
                }

                this.document.Saved = false;
            }
        }
    }
}
