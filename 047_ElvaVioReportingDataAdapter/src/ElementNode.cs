using System.Collections.Generic;

using ElvaVio.Common;
using ElvaVio.Reporting;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Represents a node in a report element hierarchy.
	/// </summary>
	/// <seealso cref="IReportDataContext.ElementHierarchy"/>
	public class ElementNode : ReportElementNodeCore<Identity, ElementNode>
	{
		/// <summary>
		/// Gets the node parent.
		/// </summary>
		/// <value>The node parent if any; otherwise, <see langword="null"/>.</value>
		public override ElementNode Parent { get; }

		/// <summary>
		/// Gets an enumerator of this node child nodes.
		/// </summary>
		/// <value>The node children.</value>
		public override IEnumerable<ElementNode> Children { get; }

		/// <summary>
		/// Gets a value indicating whether the node has child nodes.
		/// </summary>
		/// <value><see langword="true" /> if the node has child nodes; otherwise, <see langword="false" />.</value>
		public override bool HasChildren { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ElementNode"/> class.
		/// </summary>
		/// <param name="value">The node report element.</param>
		/// <param name="parent">The node parent.</param>
		/// <param name="children">The node children.</param>
		/// <param name="hasChildren">Indicates whether the node has child nodes.</param>
		/// <seealso cref="IReportDataContext.ElementHierarchy"/>
		public ElementNode(IReportElement<Identity> value, ElementNode parent, IEnumerable<ElementNode> children, bool hasChildren)
			: base(value)
		{
			// The children sequence is stored as given and is not copied. A lazily evaluated
			// sequence is enumerated again each time Children is read.
			this.Parent = parent;
			this.Children = children;
			// HasChildren is passed in separately from children, so a node can report children
			// before the sequence is enumerated.
			this.HasChildren = hasChildren;
		}

		/// <summary>
		/// This constructor leaves Parent and Children null and HasChildren false.
		/// </summary>
		public ElementNode(IReportElement<Identity> value) : base(value)
		{
		}
	}
}
