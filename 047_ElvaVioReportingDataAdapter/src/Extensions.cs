/*
 * Converts a sequence of report element identities into an EquatableSet of the long identifier
 * that each identity deterministically yields.
 */
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    internal static class Extensions
    {
        public static EquatableSet<long> ToEquatableSet(this IEnumerable<ReportElementIdentity> elements)
        {
            // The input is checked before projection, so a bad argument fails here rather than
            // inside the set constructor.
            Throw.IfNullOrEmpty(elements, "elements");
            return new EquatableSet<long>(elements.Select(e => e.GetDeterministicUniqueIdentifier()));
        }
    }
}
