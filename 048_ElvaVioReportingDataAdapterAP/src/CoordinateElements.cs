/*
 * Holds a coordinate of type T together with the report element identities that make it up. The
 * identity sequence is checked with Throw.IfNullOrEmpty before it is stored.
 */
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    internal class CoordinateElements<T>
    {
        public IEnumerable<ReportElementIdentity> Elements { get; }
        public T Coordinate { get; }

        public CoordinateElements(IEnumerable<ReportElementIdentity> elements, T coordinate)
        {
            this.Elements = Throw.IfNullOrEmpty(elements, nameof(elements));
            this.Coordinate = coordinate;
        }
    }
}
