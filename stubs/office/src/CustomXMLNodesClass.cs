// Stand-in for a node list of a custom XML part (office.dll, namespace Microsoft.Office.Core).
// The Office host programs cannot run here; this class lists nodes of the in-memory XML.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// In-memory <see cref="CustomXMLNodes"/>: a snapshot of nodes taken when the list was read.
    /// </summary>
    public class CustomXMLNodesClass : CustomXMLNodes
    {
        private readonly List<CustomXMLNode> nodes;

        internal CustomXMLNodesClass(IEnumerable<CustomXMLNode> nodes)
        {
            this.nodes = new List<CustomXMLNode>(nodes);
        }

        /// <inheritdoc />
        public int Count => this.nodes.Count;

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.nodes.GetEnumerator();
        }
    }
}
