/*
 * Holds a sequence of items with a separate total count; both pass through Throw helpers on
 * construction and are read-only afterward.
 */
using ElvaVio.Common;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Clients
{
    public class OperationResult<T>
    {
        public OperationResult(IEnumerable<T> items, int totalCount)
        {
            Items = Throw.IfNull(items, nameof(items));
            TotalCount = Throw.IfNegative(totalCount, nameof(totalCount));
        }

        public IEnumerable<T> Items { get; }
        public int TotalCount { get; }
    }
}
