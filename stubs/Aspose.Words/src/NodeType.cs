// Stand-in for the node types of the paid word-processing library Aspose.Words, which is never
// used here. Only the member the code uses is declared.
namespace Aspose.Words
{
    /// <summary>
    /// The kinds of document nodes.
    /// </summary>
    public enum NodeType
    {
        /// <summary>
        /// Nodes of any kind.
        /// </summary>
        Any,
    }
}
