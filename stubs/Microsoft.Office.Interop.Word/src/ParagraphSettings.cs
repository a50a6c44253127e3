// Part of the in-memory stand-in for Word (Microsoft.Office.Interop.Word), a host program that
// cannot run here: the settings of one paragraph, kept on its paragraph mark.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The settings of a paragraph.
    /// </summary>
    internal class ParagraphSettings
    {
        public ParagraphSettings(TrackedSpan mark)
        {
            this.Mark = mark;
        }

        /// <summary>
        /// Gets the span of the paragraph mark.
        /// </summary>
        public TrackedSpan Mark { get; }

        public int KeepWithNext { get; set; }

        public int KeepTogether { get; set; }
    }
}
