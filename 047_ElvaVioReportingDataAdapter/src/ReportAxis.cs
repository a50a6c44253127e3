using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Represents one axis of returned data, along with coordinates to retrieve it.
    /// For example, accounts on the x-axis would be one ReportAxis instance.
    /// </summary>
    public class ReportAxis
    {
        /// <summary>
        /// Represents the returned coordinates along this axis.
        /// </summary>
        private readonly List<ReportCoordinate> coordinates = new List<ReportCoordinate>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportAxis" /> class.
        /// </summary>
        internal ReportAxis()
        : this(0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportAxis" /> class.
        /// </summary>
        /// <param name="id">The ID of this instance.</param>
        internal ReportAxis(int id)
        {
            // The parameterless constructor passes zero here.
            this.Id = id;
        }

        /// <summary>
        /// Gets the ID of this element.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets the list of coordinates on this axis. First added, first coordinate(s) in the list.
        /// </summary>
        public IEnumerable<ReportCoordinate> Coordinates
        {
            get
            {
                // The read-only wrapper stops callers from casting back and changing the list, but
                // it still reflects coordinates added later.
                return this.coordinates.AsReadOnly();
            }
        }

        /// <summary>
        /// Adds a non-contiguous range of members on an axis.
        /// </summary>
        /// <param name="elementIdentities">A collection of element identifiers.</param>
        /// <returns>The newly added ReportCoordinate.</returns>
        public ReportCoordinate AddCoordinate(IEnumerable<ReportElementIdentity> elementIdentities)
        {
            // Null and empty input are both rejected, so every coordinate has at least one
            // element.
            if (elementIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException($"Value can't be null or empty.", nameof(elementIdentities));
            }

            ReportCoordinate coordinate = new ReportCoordinate(elementIdentities);
            this.coordinates.Add(coordinate);

            return coordinate;
        }

        /// <summary>
        /// Adds a non-contiguous range of members on an axis.
        /// </summary>
        /// <param name="criteria">The element criteria.</param>
        /// <returns>The newly added ReportCoordinate.</returns>
        public ReportCoordinate AddCoordinate(ReportElementCriteria criteria)
        {
            // The criteria are not checked here.
            ReportCoordinate coordinate = new ReportCoordinate(criteria);
            this.coordinates.Add(coordinate);

            return coordinate;
        }

        /// <summary>
        /// Add multiple report coordinates.
        /// </summary>
        /// <param name="coordinates">The coordinate set.</param>
        public void AddCoordinates(IEnumerable<ReportCoordinate> coordinates)
        {
            if (coordinates.IsNullOrEmpty())
            {
                throw new ArgumentException($"Value can't be null or empty.", nameof(coordinates));
            }

            // The items are added in their enumeration order, keeping the first-added,
            // first-listed order.
            this.coordinates.AddRange(coordinates);
        }

        /// <summary>
        /// Add multiple report coordinates.
        /// </summary>
        /// <param name="coordinates">The coordinate set.</param>
        public void AddCoordinates(params ReportCoordinate[] coordinates)
        {
            // This check runs before delegating so the error names the params array.
            if (coordinates.IsNullOrEmpty())
            {
                throw new ArgumentException($"Value can't be null or empty.", nameof(coordinates));
            }

            // AsEnumerable makes the call pick the IEnumerable overload rather than calling this
            // method again.
            this.AddCoordinates(coordinates.AsEnumerable());
        }

        /// <summary>
        /// Adds a non-contiguous range of members on an axis using an expansion element and the corresponding common elements.
        /// </summary>
        /// <param name="expansionElementIdentities">The expansion element's element identities.</param>
        /// <param name="commonElementIdentities">Other elements' element identities.</param>
        /// <returns>The newly added ReportExpansionCoordinate.</returns>
        public ReportExpansionCoordinate AddExpansionCoordinate(IEnumerable<ReportElementIdentity> expansionElementIdentities, IEnumerable<ReportElementIdentity> commonElementIdentities)
        {
            // Only the expansion elements must be non-empty; the common elements may be null or
            // empty.
            if (expansionElementIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException($"Value can't be null or empty.", nameof(expansionElementIdentities));
            }

            // Currently we need to have at least one expansion element
            ReportExpansionCoordinate coordinate = new ReportExpansionCoordinate(expansionElementIdentities, commonElementIdentities);
            // Expansion coordinates share the same ordered list as the plain coordinates.
            this.coordinates.Add(coordinate);

            return coordinate;
        }
    }
}
