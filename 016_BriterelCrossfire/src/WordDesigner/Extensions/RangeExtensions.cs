using System;
using Microsoft.Office.Interop.Word;

namespace Briterel.Crossfire.WordDesigner.Extensions
{
    /// <summary>
    /// Extension methods for Word ranges.
    /// </summary>
    public static class RangeExtensions
    {
        /// <summary>
        /// The characters Word puts in the text of a range that are not shown as part of a value:
        /// paragraph marks, end-of-cell marks, line breaks and spaces.
        /// </summary>
        private static readonly char[] MarkCharacters = { '\r', '\a', '\n', '\v', '\t', ' ', '\u00A0' };

        /// <summary>
        /// Compares the positions of two ranges: by start, then by end.
        /// </summary>
        /// <returns>0 when both cover the same characters; less than 0 when <paramref name="range"/> comes first; more than 0 otherwise.</returns>
        public static int CompareTo(this Range range, Range other)
        {
            if (other == null)
            {
                return 1;
            }

            int result = range.Start.CompareTo(other.Start);
            return result != 0 ? result : range.End.CompareTo(other.End);
        }

        /// <summary>
        /// Finds the first place of the value in the range, and moves the range onto it.
        /// </summary>
        /// <param name="range">The range to search; it covers the value when found, and is left as it was otherwise.</param>
        /// <param name="value">The text to find.</param>
        /// <param name="matchCase">Whether the case of the letters must match.</param>
        /// <returns><c>true</c> when the value was found.</returns>
        public static bool FindValue(this Range range, string value, bool matchCase)
        {
            string text = range.Text;
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(text))
            {
                return false;
            }

            int index = text.IndexOf(value, matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                return false;
            }

            int start = range.Start + index;
            range.Start = start;
            range.End = start + value.Length;
            return true;
        }

        /// <summary>
        /// Gets the text of the range as it is shown as a value: without the paragraph, cell and
        /// line marks and the spaces around it.
        /// </summary>
        public static string TextValue(this Range range)
        {
            string text = range.Text;
            if (text == null)
            {
                return string.Empty;
            }

            return text.Replace("\a", string.Empty).Trim(MarkCharacters);
        }

        /// <summary>
        /// Tells whether two ranges cover the same text once the marks and spaces at either end of
        /// each are left out.
        /// </summary>
        public static bool Equals_LooseLogic(this Range range, Range other)
        {
            if (other == null)
            {
                return false;
            }

            GetTrimmedBounds(range, out int start, out int end);
            GetTrimmedBounds(other, out int otherStart, out int otherEnd);
            return start == otherStart && end == otherEnd;
        }

        /// <summary>
        /// Inserts a hidden paragraph mark before the range: the text before the range, in its
        /// paragraph, becomes a paragraph of its own (an empty one when the range starts a paragraph).
        /// </summary>
        /// <returns>The paragraph that the new mark ends.</returns>
        public static Paragraph InsertHiddenParagraphBefore(this Range range)
        {
            Range insertAt = range.Duplicate;
            insertAt.Collapse(WdCollapseDirection.wdCollapseStart);
            insertAt.InsertParagraphBefore();

            // Only the new mark is hidden, not the text that comes before it.
            insertAt.Font.Hidden = 1;
            return insertAt.Paragraphs[1];
        }

        private static void GetTrimmedBounds(Range range, out int start, out int end)
        {
            start = range.Start;
            end = range.End;
            string text = range.Text ?? string.Empty;

            int leading = text.Length - text.TrimStart(MarkCharacters).Length;
            int trailing = text.Length - text.TrimEnd(MarkCharacters).Length;
            if (leading == text.Length)
            {
                // Nothing but marks: the range counts as empty at its start.
                end = start;
                return;
            }

            start += leading;
            end -= trailing;
        }
    }
}
