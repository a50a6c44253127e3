// Part of the in-memory stand-in for Word (Microsoft.Office.Interop.Word), a host program that
// cannot run here: a span of the document text that follows the edits, as Word ranges,
// bookmarks, content controls and table cells do.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A span of character positions of the document text that moves with the edits.
    /// </summary>
    internal class TrackedSpan
    {
        public TrackedSpan(int start, int end)
        {
            this.Start = start;
            this.End = end;
        }

        public int Start { get; set; }

        public int End { get; set; }

        /// <summary>
        /// Moves the span for the replacement of the text from <paramref name="start"/> to
        /// <paramref name="end"/> by <paramref name="length"/> characters. Text inserted at the start
        /// of a span goes into it; text inserted at its end stays out of it.
        /// </summary>
        public void Adjust(int start, int end, int length)
        {
            this.Start = Move(this.Start, start, end, length, true);
            this.End = System.Math.Max(this.Start, Move(this.End, start, end, length, false));
        }

        private static int Move(int position, int start, int end, int length, bool isStart)
        {
            if (position <= start)
            {
                return position;
            }

            if (position >= end)
            {
                return position - (end - start) + length;
            }

            // Inside the replaced text: a start goes to the start of the new text, an end to its end.
            return isStart ? start : start + length;
        }
    }
}
