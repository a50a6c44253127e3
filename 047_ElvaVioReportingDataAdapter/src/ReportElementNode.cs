using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A node of a tree of report elements that a data adapter delivers.
    /// </summary>
    /// <remarks>
    /// Enumerating a node yields the node itself and then its descendants, depth first.
    /// </remarks>
    public class ReportElementNode : ReportElementNodeCore<EntityIdentity, ReportElementNode>, IEnumerable<ReportElementNode>
    {
        private readonly List<ReportElementNode> children = new List<ReportElementNode>();
        private ReportElementNode parent;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementNode"/> class.
        /// </summary>
        /// <param name="value">The element of the node.</param>
        public ReportElementNode(IReportElement<EntityIdentity> value)
            : base(value)
        {
        }

        /// <summary>
        /// Gets the parent node; <see langword="null"/> for the root.
        /// </summary>
        public override ReportElementNode Parent => this.parent;

        /// <summary>
        /// Gets the child nodes.
        /// </summary>
        public override IEnumerable<ReportElementNode> Children => this.children.AsReadOnly();

        /// <summary>
        /// Gets a value indicating whether the node has child nodes.
        /// </summary>
        public override bool HasChildren => this.children.Count > 0;

        /// <summary>
        /// Gets the number of child nodes.
        /// </summary>
        public int ChildrenCount => this.children.Count;

        /// <summary>
        /// Gets the first child node, or <see langword="null"/>.
        /// </summary>
        public ReportElementNode FirstChild => this.children.Count > 0 ? this.children[0] : null;

        /// <summary>
        /// Gets the next child node of the same parent, or <see langword="null"/>.
        /// </summary>
        public ReportElementNode NextSibling
        {
            get
            {
                if (this.parent == null)
                {
                    return null;
                }

                int index = this.parent.children.IndexOf(this) + 1;
                return index < this.parent.children.Count ? this.parent.children[index] : null;
            }
        }

        /// <summary>
        /// Gets all nodes below this one, depth first.
        /// </summary>
        public IEnumerable<ReportElementNode> Descendants => this.Skip(1);

        /// <summary>
        /// Gets or sets a value indicating whether the tree below this node holds more than one
        /// top-level hierarchy.
        /// </summary>
        public bool HasMultipleTopLevelHierarchies { get; set; }

        /// <summary>
        /// Gets or sets the position of the node in the enumeration of its tree.
        /// </summary>
        public int SortOrder { get; set; }

        /// <summary>
        /// Appends a node for the given element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The new child node.</returns>
        public ReportElementNode AppendChild(IReportElement<EntityIdentity> element)
        {
            return this.AppendChild(new ReportElementNode(element));
        }

        /// <summary>
        /// Appends a node that belongs to no tree yet.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The appended node.</returns>
        public ReportElementNode AppendChild(ReportElementNode node)
        {
            node.parent = this;
            this.children.Add(node);

            return node;
        }

        /// <summary>
        /// Appends a node for the given element to the parent of this node.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The new sibling node.</returns>
        public ReportElementNode AppendSibling(IReportElement<EntityIdentity> element)
        {
            return this.parent.AppendChild(element);
        }

        /// <summary>
        /// Serializes the node and its descendants.
        /// </summary>
        /// <returns>The XML form of the tree.</returns>
        public XElement Serialize()
        {
            var element = new XElement(
                "node",
                new XAttribute("name", this.Value.Name ?? string.Empty),
                new XElement("id", this.Value.Id?.ToXml()));

            if (this.Value.Description != null)
            {
                element.Add(new XAttribute("description", this.Value.Description));
            }

            element.Add(this.children.Select(c => c.Serialize()));

            return element;
        }

        /// <inheritdoc />
        public IEnumerator<ReportElementNode> GetEnumerator()
        {
            var stack = new Stack<ReportElementNode>();
            stack.Push(this);

            while (stack.Count > 0)
            {
                var node = stack.Pop();
                yield return node;

                for (int i = node.children.Count - 1; i >= 0; i--)
                {
                    stack.Push(node.children[i]);
                }
            }
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
