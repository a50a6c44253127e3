/*
 * Read-only result holding tree items with a total count and an offset, each passed through a
 * Throw helper on construction.
 */
using System.Collections.Generic;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Clients
{
    public class TreeNavigationResult
    {
        public IEnumerable<ITreeItem> TreeItems { get; }
        public int TotalCount { get; }
        public int Offset { get; }

        public TreeNavigationResult(IEnumerable<ITreeItem> treeItems, int totalCount, int offset)
        {
            TreeItems = Throw.IfNull(treeItems, nameof(treeItems));
            TotalCount = Throw.IfNegative(totalCount, nameof(totalCount));
            // Offset and count are checked separately; nothing here ties the offset to the total
            // count or to the number of items.
            Offset = Throw.IfNegative(offset, nameof(offset));
        }
    }
}
