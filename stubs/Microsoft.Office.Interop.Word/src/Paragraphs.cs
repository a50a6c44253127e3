// Stand-in for the Paragraphs interface of the Word primary interop assembly
// (Microsoft.Office.Interop.Word). Word is a host program and cannot run here; ParagraphsClass is the
// in-memory implementation. Only the members the code calls are declared.
using System.Collections;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The paragraphs of a range.
    /// </summary>
    public interface Paragraphs : IEnumerable
    {
        /// <summary>
        /// Gets the number of paragraphs.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets a paragraph.
        /// </summary>
        /// <param name="Index">The one-based index.</param>
        /// <returns>The paragraph.</returns>
        Paragraph this[int Index] { get; }
    }
}
