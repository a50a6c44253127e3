/*
 * Carries one explorer entry's data as plain settable properties with no logic of its own; the
 * comparers read its region key, explorer type and sort index.
 */
using System;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using System.Reflection;

namespace Jalvono.MAX.Crossfire.Presenters.ReviewersGuide
{
    [Obfuscation(Exclude = true)]
    public class ExplorerItem : IExplorerItem
    {
        public ExplorerItem()
        {
        }

        public Guid Key { get; set; }
        public IRegionKey RegionKey { get; set; }
        public string Label { get; set; }
        public Guid? ParentKey { get; set; }
        public Jalvono.MAX.Common.DataModel.ExplorerType ExplorerType { get; set; }
        public string LeafLabel { get; set; }

        /// <summary>
        /// When null on either item, ExplorerComparer orders by region position instead.
        /// </summary>
        public int? SortIndex { get; set; }
    }
}
