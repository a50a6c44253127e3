/*
 * Carries what TreeHelper's builders return: the root TreeItems, the items marked selected during
 * the build, and optionally a map of source items placed more than once. A null tree or null
 * selection throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.ViewModels
{
    public class BuildTreeResult
    {
        public ObservableCollection<TreeItem> Tree { get; }
        public IEnumerable<TreeItem> SelectedItems { get; }
        /// <summary>
        /// Null unless the three-argument constructor is used; TreeHelper.BuildTree picks that
        /// constructor only when duplicate tracking recorded entries.
        /// </summary>
        public IDictionary<ITreeItem, ICollection<TreeItem>> DuplicateItems { get; }

        public BuildTreeResult(ObservableCollection<TreeItem> tree, IEnumerable<TreeItem> selectedItems)
        {
            this.Tree = tree ?? throw new ArgumentNullException(nameof(tree));
            this.SelectedItems = selectedItems ?? throw new ArgumentNullException(nameof(selectedItems));
        }

        public BuildTreeResult(ObservableCollection<TreeItem> tree, IEnumerable<TreeItem> selectedItems, IDictionary<ITreeItem, ICollection<TreeItem>> duplicateItems)
            : this(tree, selectedItems)
        {
            this.DuplicateItems = duplicateItems ?? throw new ArgumentNullException(nameof(duplicateItems));
        }
    }
}
