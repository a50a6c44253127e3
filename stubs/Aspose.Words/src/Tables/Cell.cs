// Part of the stand-in for the paid word-processing library Aspose.Words, which is never used
// here: a cell of a table row of the in-memory document, made of paragraphs.
namespace Aspose.Words.Tables
{
    /// <summary>
    /// A cell of a table row.
    /// </summary>
    internal class Cell : CompositeNode
    {
    }
}
