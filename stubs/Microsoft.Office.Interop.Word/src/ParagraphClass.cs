// Stand-in for a Word paragraph (Microsoft.Office.Interop.Word). Word is a host program and cannot
// run here; this class is a paragraph of an in-memory DocumentClass.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="Paragraph"/>.
    /// </summary>
    public class ParagraphClass : Paragraph
    {
        internal ParagraphClass(DocumentClass document, int start, int end)
        {
            this.Range = new RangeClass(document, start, end);
        }

        /// <inheritdoc />
        public Range Range { get; }
    }
}
