/*
 * One explorer entry, identified by a Guid and tied to a region key. ParentKey and SortIndex are
 * nullable, so an entry may have neither.
 */
using System;

namespace Jalvono.MAX.Common.DataModel.ReviewersGuide {
    public interface IExplorerItem {
        Guid Key { get; set; }
        IRegionKey RegionKey { get; set; }
        string Label { get; set; }
        Guid? ParentKey { get; set; }
        ExplorerType ExplorerType { get; set; }
        string LeafLabel { get; set; }
        int? SortIndex { get; set; }
    }
}
