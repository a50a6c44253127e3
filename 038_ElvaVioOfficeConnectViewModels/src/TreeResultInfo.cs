/*
 * Holds a built tree of T items with an optional map from source ITreeItem to the TreeItems built
 * for it; DuplicateItems stays null when only the tree is given, and both constructors reject null
 * arguments.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.ViewModels
{
    public class TreeResultInfo<T>
    {
        public ICollection<T> Tree { get; }

        public IDictionary<ITreeItem, ICollection<TreeItem>> DuplicateItems { get; }

        public TreeResultInfo(ICollection<T> tree)
        {
            this.Tree = tree ?? throw new ArgumentNullException(nameof(tree));
        }

        public TreeResultInfo(ICollection<T> tree, IDictionary<ITreeItem, ICollection<TreeItem>> duplicateItems)
            : this(tree)
        {
            this.DuplicateItems = duplicateItems ?? throw new ArgumentNullException(nameof(duplicateItems));
        }
    }
}
