/*
 * Holds options for an element tree. The items to expand are fixed at construction, and every
 * other option can be set freely.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class ElementTreeOptions<T>
    {
        public ElementTreeContentOptions TreeOptions { get; set; }

        public ElementTreeSelectionType SelectionType { get; set; }

        public bool ExpandRootNodes { get; set; }

        public IEnumerable<T> ExpandedItems { get; }

        public bool PopulateDuplicateItems { get; set; }

        /// <summary>
        /// Uses an empty sequence, so ExpandedItems is never null.
        /// </summary>
        public ElementTreeOptions() : this(Enumerable.Empty<T>())
        {
        }

        public ElementTreeOptions(IEnumerable<T> treeItems)
        {
            ExpandedItems = treeItems ?? throw new ArgumentNullException(nameof(treeItems));
        }
    }
}
