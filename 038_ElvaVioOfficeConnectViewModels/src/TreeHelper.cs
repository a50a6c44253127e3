/*
 * Converts a forest of ITreeItem sources into linked TreeItem view nodes, and searches such trees.
 * BuildTree walks the source recursively through CreateItems and CreateItem. BuildTreeIterative
 * visits nodes in the same pre-order with explicit stacks, matching built parents by name and
 * suspending TreeItem notifications. Both send every node through CreateSingleItem, which copies
 * flags, numbers nodes through a shared ref counter, marks requested selections and forwards each
 * node's PropertyChanged via TreeItemPropertyChanged. Only BuildTree can also report source items
 * placed more than once. FindTreeItem runs a depth-first predicate search.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ElvaVio.Common;
using System.Diagnostics.CodeAnalysis;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.ViewModels
{
    public class TreeHelper
    {
        /// <summary>
        /// Raised with the changed TreeItem as sender for any item this helper built; each item
        /// holds a reference to the helper through that subscription.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> TreeItemPropertyChanged;

        public BuildTreeResult BuildTree(IEnumerable<ITreeItem> treeItems)
        {
            return this.BuildTree(treeItems, null);
        }

        public BuildTreeResult BuildTree(IEnumerable<ITreeItem> treeItems, bool populateDuplicateItems)
        {
            return this.BuildTree(treeItems, null, populateDuplicateItems);
        }

        public BuildTreeResult BuildTree(IEnumerable<ITreeItem> treeItems, IEnumerable<ITreeItem> selectedItems)
        {
            return this.BuildTree(treeItems, selectedItems, false);
        }

        /// <summary>
        /// A null or empty selectedItems means nothing is preselected; the timing event is
        /// completed in finally even if building throws.
        /// </summary>
        public BuildTreeResult BuildTree(IEnumerable<ITreeItem> treeItems, IEnumerable<ITreeItem> selectedItems, bool populateDuplicateItems)
        {
            CommonTimingEventSource.Log.EventStarted(TimingEventType.BuildTree, "TreeHelper");
            try
            {
                IDictionary<ITreeItem, ICollection<TreeItem>> duplicateItems = new Dictionary<ITreeItem, ICollection<TreeItem>>();
                int index = 0;
                List<TreeItem> selectedTreeItems = new List<TreeItem>();

                // 1. Transform tree items to tree views.
                HashSet<ITreeItem> selected = null;
                // The set gives constant-time membership checks per created node and matches by
                // the equality ITreeItem provides.
                if (!selectedItems.IsNullOrEmpty())
                {
                    selected = new HashSet<ITreeItem>(selectedItems);
                }

                // index starts at 0 and is shared by ref through the recursion, giving pre-order
                // numbers: root 0, its first child 1, that child's child 2, the root's second
                // child 3.
                var finalTree = this.CreateItems(treeItems, ref index, selectedTreeItems, populateDuplicateItems, duplicateItems, selected);

                // Non-empty only when populateDuplicateItems was true and the input had items;
                // entries seen once are then dropped. Example: one ITreeItem placed under two
                // parents maps to two TreeItems and is kept. If the filter leaves nothing, this
                // branch still returns, so DuplicateItems is empty rather than null.
                if (duplicateItems.Count > 0)
                {
                    duplicateItems =
                        duplicateItems.Where(kv => kv.Value.Count > 1)
                            .ToDictionary(item => item.Key, item => item.Value);

                    return new BuildTreeResult(finalTree, selectedTreeItems, duplicateItems);
                }

                return new BuildTreeResult(finalTree, selectedTreeItems);
            }
            finally
            {
                CommonTimingEventSource.Log.EventCompleted(TimingEventType.BuildTree, "TreeHelper");
            }
        }

        public BuildTreeResult BuildTreeIterative(IEnumerable<ITreeItem> sourceItems)
        {
            return this.BuildTreeIterative(sourceItems, null);
        }

        /// <summary>
        /// Only top-level items come from sourceItems; descendants are reached through each item's
        /// Children. No duplicate tracking is done here.
        /// </summary>
        public BuildTreeResult BuildTreeIterative(IEnumerable<ITreeItem> sourceItems, IEnumerable<ITreeItem> selectedItems)
        {
            CommonTimingEventSource.Log.EventStarted(TimingEventType.BuildTree, "TreeHelper");
            BuildTreeResult finalTreeResult = null;
            // Null or empty input returns an empty tree and empty selection at once.
            if (sourceItems.IsNullOrEmpty())
            {
                return new BuildTreeResult(new ObservableCollection<TreeItem>(), new Collection<TreeItem>());
            }

            int index = 0;
            IEnumerator<ITreeItem> sourceItemsEnumerator = sourceItems.GetEnumerator();
            // Source nodes still to visit; children are pushed last-to-first so they pop in their
            // original order, giving pre-order.
            Stack<ITreeItem> consistencyCheckSourceStack = new Stack<ITreeItem>();
            Collection<TreeItem> finalTree = new Collection<TreeItem>();
            List<TreeItem> selectedTreeItems = new List<TreeItem>();
            HashSet<ITreeItem> selected = null;
            if (!selectedItems.IsNullOrEmpty())
            {
                selected = new HashSet<ITreeItem>(selectedItems);
            }

            // Previous node at the current level, used for sibling links; it carries across roots,
            // so consecutive top-level items are chained as siblings too.
            TreeItem lastTreeViewItem = null;
            try
            {
                // DE2352: OC - UI hung while parsing large model - improved
                TreeItem.SuspendNotification();
                TreeItem rootTreeItem = null;
                while (sourceItemsEnumerator.MoveNext())
                {
                    // Both ancestor stacks restart for each top-level item: targetStack holds
                    // built TreeItems, consistencyCheckTargetStack the source items with children
                    // that are open on the current path.
                    Stack<TreeItem> targetStack = new Stack<TreeItem>();
                    Stack<ITreeItem> consistencyCheckTargetStack = new Stack<ITreeItem>();
                    TreeItem treeItemParent = null;
                    ITreeItem consistencyCheckTargetParent = null;
                    rootTreeItem = null;

                    consistencyCheckSourceStack.Push(sourceItemsEnumerator.Current);

                    while (consistencyCheckSourceStack.Count > 0)
                    {
                        var itemToProcess = consistencyCheckSourceStack.Pop();

                        // find matching ancestor on the source stack
                        while (consistencyCheckTargetStack.Count > 0 && itemToProcess.Parent != consistencyCheckTargetParent)
                        {
                            var candidateParent = consistencyCheckTargetStack.Peek();
                            if (itemToProcess.Parent == candidateParent)
                            {
                                consistencyCheckTargetParent = candidateParent;
                                break;
                            }

                            // Each pop discards an ancestor whose subtree is finished; the loop
                            // stops once the popped node is the item's Parent (by reference) or
                            // the stack is empty.
                            consistencyCheckTargetParent = consistencyCheckTargetStack.Pop();
                        }

                        // find matching ancestor on target stack via name
                        while (targetStack.Count > 0 && treeItemParent != null && !treeItemParent.Name.Equals(consistencyCheckTargetParent?.Name, StringComparison.Ordinal))
                        {
                            lastTreeViewItem = null;
                            var candidateTreeItem = targetStack.Peek();
                            // Built ancestors are matched to the source ancestor by Name with
                            // ordinal comparison, not by reference.
                            if (consistencyCheckTargetParent != null && consistencyCheckTargetParent.Name.Equals(candidateTreeItem.Name, StringComparison.Ordinal))
                            {
                                treeItemParent = candidateTreeItem;
                                // Example: after child A's subtree under P is done, matching P
                                // sets lastTreeViewItem to A, so the next child B gets A as its
                                // PreviousSibling.
                                lastTreeViewItem = treeItemParent.Children?.LastOrDefault();
                                break;
                            }

                            treeItemParent = targetStack.Pop();
                        }

                        // treeItemParent is null for a root; index keeps counting across all
                        // roots.
                        var newTreeItem = this.CreateSingleItem(itemToProcess, ref index, selectedTreeItems, selected, treeItemParent);
                        if (lastTreeViewItem != null)
                        {
                            lastTreeViewItem.NextSibling = newTreeItem;
                            newTreeItem.PreviousSibling = lastTreeViewItem;
                        }

                        lastTreeViewItem = newTreeItem;

                        // The first node created for a top-level item is its root; only roots go
                        // into finalTree, the rest hang off Children.
                        if (rootTreeItem == null)
                        {
                            rootTreeItem = newTreeItem;
                        }

                        treeItemParent?.Children.Add(newTreeItem);

                        // Only items with children become ancestors; leaves are never pushed onto
                        // either target stack.
                        if (itemToProcess.Children?.Count > 0)
                        {
                            // If there has been an orphan, reset when the next child is processed
                            lastTreeViewItem = null;
                            consistencyCheckTargetStack.Push(itemToProcess);
                            targetStack.Push(newTreeItem);
                            consistencyCheckTargetParent = itemToProcess;
                            treeItemParent = newTreeItem;

                            for (int i = itemToProcess.Children.Count - 1; i > -1; --i)
                            {
                                consistencyCheckSourceStack.Push(itemToProcess.Children[i]);
                            }
                        }
                    }

                    if (rootTreeItem != null)
                    {
                        // The finished root becomes the previous sibling of the next top-level
                        // item.
                        lastTreeViewItem = rootTreeItem;
                        finalTree.Add(rootTreeItem);
                    }
                }
            }
            finally
            {
                // Resume runs even on failure; otherwise every TreeItem would stay silenced.
                TreeItem.ResumeNotification();
                sourceItemsEnumerator.Dispose();
                finalTreeResult = new BuildTreeResult(new ObservableCollection<TreeItem>(finalTree), selectedTreeItems);
                CommonTimingEventSource.Log.EventCompleted(TimingEventType.BuildTree, "TreeHelper");
            }

            return finalTreeResult;
        }

        private ObservableCollection<TreeItem> CreateItems(
            IEnumerable<ITreeItem> treeItems,
            ref int index,
            ICollection<TreeItem> selectedTreeItems,
            bool populateDuplicateItems,
            IDictionary<ITreeItem, ICollection<TreeItem>> duplicateItems,
            HashSet<ITreeItem> selectedItems = null,
            TreeItem parent = null)
        {
            // Null children give an empty collection, which ends the recursion at leaves.
            var result = new ObservableCollection<TreeItem>();
            if (treeItems == null)
            {
                return result;
            }

            TreeItem previous = null;
            foreach (var item in treeItems)
            {
                var current = this.CreateItem(
                    item,
                    ref index,
                    selectedTreeItems,
                    populateDuplicateItems,
                    duplicateItems,
                    selectedItems,
                    parent);
                // Every node is recorded under its source item, nested ones included through the
                // recursion, so the map counts each placement.
                if (populateDuplicateItems)
                {
                    ICollection<TreeItem> currentItems;
                    if (!duplicateItems.TryGetValue(item, out currentItems))
                    {
                        duplicateItems.Add(item, new List<TreeItem> { current });
                    }
                    else
                    {
                        currentItems.Add(current);
                    }
                }

                // Sibling links stay within one children list; the first item of each list has no
                // PreviousSibling.
                if (previous != null)
                {
                    previous.NextSibling = current;
                    current.PreviousSibling = previous;
                }

                // Nodes are attached to their parent here; the returned collection matters only at
                // top level, since CreateItem discards nested results.
                parent?.Children.Add(current);

                previous = current;

                result.Add(current);
            }

            return result;
        }

        private TreeItem CreateItem(
            ITreeItem item,
            ref int index,
            ICollection<TreeItem> selectedTreeItems,
            bool populateDuplicateItems,
            IDictionary<ITreeItem, ICollection<TreeItem>> duplicateItems,
            HashSet<ITreeItem> selectedItems,
            TreeItem parent = null)
        {
            // The parent is created before its children, which gives pre-order numbering.
            var result = this.CreateSingleItem(item, ref index, selectedTreeItems, selectedItems, parent);
            this.CreateItems(item.Children, ref index, selectedTreeItems, populateDuplicateItems, duplicateItems, selectedItems, result);
            return result;
        }

        private TreeItem CreateSingleItem(ITreeItem item, ref int index, ICollection<TreeItem> selectedTreeItems, HashSet<ITreeItem> selectedItems = null, TreeItem parent = null)
        {
            // index++ hands out the current value and then advances the caller's counter.
            var result = parent != null ? new TreeItem(item.Name, item, index++, parent) : new TreeItem(item.Name, item, index++);

            result.Description = item.Description;
            result.AllowOnlySingleSelection = item.AllowOnlySingleSelection;
            result.IsSelectable = item.Selectable;
            result.IsSelectableGroup = item.SelectableGroup;
            result.IsExpanded = item.Expanded;
            // Only ToggleState.On counts as checked; any other state leaves IsChecked false.
            result.IsChecked = item.ToggleState == ToggleState.On;

            // Selected nodes are appended in creation order, so SelectedItems follows pre-order.
            // Setting IsSelected also calls Container.SetSelectedItem if a container is reachable.
            if (selectedItems?.Contains(item) == true)
            {
                result.IsSelected = true;
                selectedTreeItems.Add(result);
            }

            result.PropertyChanged += this.Treeitem_PropertyChanged;

            return result;
        }

        private void Treeitem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.TreeItemPropertyChanged?.Invoke(sender, e);
        }

        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "VS complains about complexity even though the FindTree method is small..")]
        public static TreeItem FindTreeItem(IEnumerable<TreeItem> treeItems, Predicate<TreeItem> predicate)
        {
            if (treeItems == null)
            {
                throw new ArgumentNullException(nameof(treeItems));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            return FindTreeItemInternal(treeItems, predicate);
        }

        private static TreeItem FindTreeItemInternal(IEnumerable<TreeItem> treeItems, Predicate<TreeItem> predicate)
        {
            foreach (TreeItem child in treeItems)
            {
                TreeItem found = FindTreeItem(child, predicate);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private static TreeItem FindTreeItem(TreeItem parent, Predicate<TreeItem> predicate)
        {
            if (predicate(parent))
            {
                return parent;
            }

            return FindTreeItemInternal(parent.Children, predicate);
        }
    }
}
