using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A coordinate of a result axis, held as the unique identifiers of its elements.
    /// </summary>
    /// <remarks>
    /// Two axis coordinates are equal when they hold the same elements, in any order.
    /// </remarks>
    public sealed class AxisCoordinate : IEquatable<AxisCoordinate>
    {
        private readonly EquatableSet<long> elementIds;

        /// <summary>
        /// Initializes a new instance of the <see cref="AxisCoordinate"/> class.
        /// </summary>
        /// <param name="elements">The element identities.</param>
        public AxisCoordinate(IEnumerable<ReportElementIdentity> elements)
        {
            Throw.IfNullOrEmpty(elements, nameof(elements));
            this.elementIds = elements.ToEquatableSet();
        }

        /// <summary>
        /// Gets the number of elements of the coordinate.
        /// </summary>
        public int ElementCount => this.elementIds.Count;

        /// <summary>
        /// Gets the unique identifiers of the elements.
        /// </summary>
        public IEnumerable<long> ElementUniqueIdentifiers => this.elementIds;

        /// <inheritdoc />
        public bool Equals(AxisCoordinate other)
        {
            return other != null && this.elementIds.Equals(other.elementIds);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return this.Equals(obj as AxisCoordinate);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.elementIds.GetHashCode();
        }
    }
}
