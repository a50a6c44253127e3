using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Describes the function of an element in the tree of report element data.
	/// In many cases, the type will generate the nodes when requested.
	/// </summary>
	public interface IReportElementNode
	{
		/// <summary>
		/// Gets the value of this node.
		/// </summary>
		IReportElement<Identity> Value { get; }

		/// <summary>
		/// Gets the parent of this node.
		/// </summary>
		/// <remarks>
		/// In some cases, nodes may be unresolved if the source is not a hierarchical
		/// set of data. A null parent is a guaranteed, unequivocal indication that the
		/// parent is unresolved.
		/// </remarks>
		IReportElementNode Parent { get; }

		/// <summary>
		/// Gets the list of child nodes belonging to this element.
		/// </summary>
		IEnumerable<IReportElementNode> Children { get; }

		/// <summary>
		/// Gets a value indicating whether or not the node has any child nodes.
		/// </summary>
		bool HasChildren { get; }
	}
}
