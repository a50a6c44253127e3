// Stand-in for the Paragraph interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; ParagraphClass is the
// in-memory implementation. Only the members the code calls are declared.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A paragraph: its text up to and including its paragraph mark.
    /// </summary>
    public interface Paragraph
    {
        /// <summary>
        /// Gets the range of the paragraph.
        /// </summary>
        Range Range { get; }
    }
}
