/*
 * Holds a parent element identity with an offset and a total count. Each argument goes through a
 * Throw guard, and the guard's returned value is what gets stored.
 */
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class ElementNavigationInfo
    {
        public Identity ParentId { get; }

        public int Offset { get; }

        public int TotalCount { get; }

        public ElementNavigationInfo(Identity parentId, int offset, int totalCount)
        {
            ParentId = Throw.IfNull(parentId, nameof(parentId));
            Offset = Throw.IfNegative(offset, nameof(offset));
            TotalCount = Throw.IfNegative(totalCount, nameof(totalCount));
        }
    }
}
