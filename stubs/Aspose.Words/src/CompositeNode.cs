// Stand-in for a node with children of the paid word-processing library Aspose.Words, which is
// never used here: a node of the in-memory document tree that holds other nodes.
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Words
{
    /// <summary>
    /// A node that holds child nodes.
    /// </summary>
    public abstract class CompositeNode : Node
    {
        /// <summary>
        /// Gets the child nodes, in order.
        /// </summary>
        internal List<Node> Children { get; } = new List<Node>();

        /// <summary>
        /// Gets the first child node, or <c>null</c> when there is none.
        /// </summary>
        public Node FirstChild => this.Children.FirstOrDefault();

        /// <summary>
        /// Adds a node as the last child; a node that has a parent is moved from it.
        /// </summary>
        /// <param name="newChild">The node.</param>
        /// <returns>The node.</returns>
        public Node AppendChild(Node newChild)
        {
            newChild.Remove();
            this.Children.Add(newChild);
            newChild.ParentNode = this;
            return newChild;
        }

        /// <summary>
        /// Gets the child nodes of a kind.
        /// </summary>
        /// <param name="nodeType">The kind of nodes.</param>
        /// <param name="isDeep"><c>true</c> for all descendants, <c>false</c> for the immediate children.</param>
        /// <returns>The nodes.</returns>
        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep)
        {
            return new NodeCollection(isDeep ? this.Descendants().ToList() : this.Children.ToList());
        }

        internal void InsertBefore(Node newChild, Node refChild)
        {
            newChild.Remove();
            int index = refChild == null ? -1 : this.Children.IndexOf(refChild);
            this.Children.Insert(index < 0 ? this.Children.Count : index, newChild);
            newChild.ParentNode = this;
        }

        internal void RemoveChild(Node child)
        {
            if (this.Children.Remove(child))
            {
                child.ParentNode = null;
            }
        }

        private IEnumerable<Node> Descendants()
        {
            foreach (Node child in this.Children)
            {
                yield return child;
                if (child is CompositeNode composite)
                {
                    foreach (Node descendant in composite.Descendants())
                    {
                        yield return descendant;
                    }
                }
            }
        }
    }
}
