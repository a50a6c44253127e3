using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ElvaVio.OfficeConnect.ViewModels;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Crossfire.Managers.DataProviders;

namespace Jalvono.MAX.Crossfire.DesignerControls.Wpf.ViewModels
{
    /// <summary>
    /// View model of the results tab: the tree of the items found by the last review filter.
    /// Selecting an item shows its region in the document.
    /// </summary>
    public class FolioReviewViewModel
    {
        /// <summary>
        /// The items found, grouped under their sheets.
        /// </summary>
        public ObservableCollection<TreeItem> TreeItems { get; } = new ObservableCollection<TreeItem>();

        /// <summary>
        /// Shows the items found by a review filter, each under its parent item, in the order given.
        /// </summary>
        public void SetReviewFilter(IEnumerable<IExplorerItem> reviewNodes)
        {
            this.TreeItems.Clear();
            if (reviewNodes == null)
            {
                return;
            }

            var treeItems = new Dictionary<Guid, TreeItem>();
            foreach (IExplorerItem node in reviewNodes)
            {
                TreeItem parent = null;
                if (node.ParentKey.HasValue)
                {
                    treeItems.TryGetValue(node.ParentKey.Value, out parent);
                }

                string name = string.IsNullOrEmpty(node.LeafLabel) ? node.Label : node.LeafLabel;
                var treeItem = parent == null ? new TreeItem(name, node) : new TreeItem(name, node, parent);
                treeItems[node.Key] = treeItem;
                if (parent != null)
                {
                    parent.Children.Add(treeItem);
                    parent.IsExpanded = true;
                }
                else
                {
                    this.TreeItems.Add(treeItem);
                }
            }
        }

        /// <summary>
        /// Removes the results of the last review filter.
        /// </summary>
        public void ClearFilterDefinition()
        {
            this.TreeItems.Clear();
        }

        /// <summary>
        /// Shows the region of the selected result item in the document.
        /// </summary>
        public static void SelectedItemChanged(TreeItem selectedItem)
        {
            if (selectedItem?.Value is IExplorerItem explorerItem)
            {
                new BaseProvider().ActivateRegion(explorerItem.RegionKey);
            }
        }
    }
}
