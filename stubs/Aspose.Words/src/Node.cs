// Stand-in for a document node of the paid word-processing library Aspose.Words, which is never
// used here: a node of the in-memory document tree that Document.Save writes with
// DocumentFormat.OpenXml.
namespace Aspose.Words
{
    /// <summary>
    /// A node of a document.
    /// </summary>
    public abstract class Node
    {
        /// <summary>
        /// Gets or sets the node that holds this one, or <c>null</c>.
        /// </summary>
        internal CompositeNode ParentNode { get; set; }

        /// <summary>
        /// Removes the node from its parent.
        /// </summary>
        public void Remove()
        {
            this.ParentNode?.RemoveChild(this);
        }
    }
}
