using ElvaVio.Common;
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Represents nodes in the trees of the report elements returned by data adapters.
    /// </summary>
    public abstract class ReportElementNodeCore<TIdentity, TNode> : IReportElementNode
        where TIdentity : Identity
        where TNode : ReportElementNodeCore<TIdentity, TNode>
    {
        /// <summary>
        /// Gets the element represented by this node.
        /// </summary>
        public IReportElement<TIdentity> Value { get; }
        /// <summary>
        /// The explicit interface members expose the strongly typed node through the non-generic
        /// view without a second set of properties.
        /// </summary>
        IReportElement<Identity> IReportElementNode.Value { get { return Value; } }
        IReportElementNode IReportElementNode.Parent { get { return Parent; } }
        IEnumerable<IReportElementNode> IReportElementNode.Children { get { return Children; } }
        bool IReportElementNode.HasChildren { get { return HasChildren; } }

        /// <summary>
        /// Gets the parent. This will be null only for the root of the hierarchy.
        /// </summary>
        public abstract TNode Parent { get; }

        /// <summary>
        /// Gets the child elements of this element.
        /// </summary>
        public abstract IEnumerable<TNode> Children { get; }

        /// <summary>
        /// Gets a value indicating whether this element has any children.
        /// </summary>
        public abstract bool HasChildren { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementNodeCore{TIdentity, TNode}"/> class.
        /// </summary>
        /// <param name="value">The reportable element.</param>
        protected ReportElementNodeCore(IReportElement<TIdentity> value)
        {
            // The value is stored as given with no null check.
            this.Value = value;
        }
    }
}
