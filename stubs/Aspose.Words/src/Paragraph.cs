// Part of the stand-in for the paid word-processing library Aspose.Words, which is never used
// here: a paragraph of the in-memory document, with its text.
using System.Text;

namespace Aspose.Words
{
    /// <summary>
    /// A paragraph.
    /// </summary>
    internal class Paragraph : Node
    {
        /// <summary>
        /// Gets the text of the paragraph.
        /// </summary>
        public StringBuilder Text { get; } = new StringBuilder();
    }
}
