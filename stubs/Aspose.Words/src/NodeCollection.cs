// Stand-in for a node collection of the paid word-processing library Aspose.Words, which is never
// used here: a list of document nodes.
using System.Collections.Generic;

namespace Aspose.Words
{
    /// <summary>
    /// A list of nodes.
    /// </summary>
    public class NodeCollection
    {
        private readonly List<Node> nodes;

        internal NodeCollection(List<Node> nodes)
        {
            this.nodes = nodes;
        }

        /// <summary>
        /// Gets the number of nodes.
        /// </summary>
        public int Count => this.nodes.Count;
    }
}
