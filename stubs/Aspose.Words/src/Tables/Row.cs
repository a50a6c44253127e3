// Stand-in for a table row of the paid word-processing library Aspose.Words, which is never used
// here: a row of a table of the in-memory document, made of cells.
namespace Aspose.Words.Tables
{
    /// <summary>
    /// A row of a table.
    /// </summary>
    public class Row : CompositeNode
    {
        internal Row()
        {
        }
    }
}
