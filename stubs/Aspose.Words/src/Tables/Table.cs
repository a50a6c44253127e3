// Stand-in for a table of the paid word-processing library Aspose.Words, which is never used here:
// a table of the in-memory document, made of rows of cells.
namespace Aspose.Words.Tables
{
    /// <summary>
    /// A table.
    /// </summary>
    public class Table : CompositeNode
    {
        internal Table()
        {
        }
    }
}
