/*
 * Pairs an element type with its default identities. CoordinateSetData fills a coordinate that
 * lacks this type with the first identity, and marks the coordinate invalid when there are
 * several.
 */
using System.Collections.Generic;

using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    internal class CoordinateTypeDefaults
    {
        public CoordinateTypeDefaults(ReportElementType elementType, IEnumerable<ReportElementIdentity> elements)
        {
            ElementType = Throw.IfNull(elementType, "elementType");
            Elements = Throw.IfNullOrEmpty(elements, "elements");
        }

        public ReportElementType ElementType { get; }

        public IEnumerable<ReportElementIdentity> Elements { get; }
    }
}
