// Stand-in for a section body of the paid word-processing library Aspose.Words, which is never
// used here: the paragraphs and tables of a section.
namespace Aspose.Words
{
    /// <summary>
    /// The main text of a section: paragraphs and tables.
    /// </summary>
    public class Body : CompositeNode
    {
        internal Body()
        {
        }
    }
}
