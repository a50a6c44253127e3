/*
 * Replaces the TreeView's own single selection with one kept in two places, the items' IsSelected
 * flags and the SelectedItems collection, which SelectItem, ClearSelection, SelectRange and the
 * Ctrl branch of the click handler keep in step. Mouse clicks are handled in the preview phase.
 * Item templates and styles are built in code: children come from VisibleChildren, expansion is
 * bound two-way, visibility follows IsVisible, and the highlight is a data trigger on IsSelected
 * instead of TreeViewItem's own selection. Each change to the selection ends in
 * SelectedItemsChanged with a copied list, and lastSelectedItem is the anchor for Shift ranges.
 */
namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using ElvaVio.OfficeConnect.ViewModels;

    /// <summary>
    /// Tree of <see cref="TreeItem"/>s in which several items can be selected: a click selects
    /// one item, Ctrl+click adds or removes an item, Shift+click adds the items between the last
    /// selected one and the clicked one. The selection is kept in the items' IsSelected and in
    /// <see cref="SelectedItems"/>.
    /// </summary>
    public class MultipleSelectionTreeView : TreeView
    {
        /// <summary>
        /// The anchor for Shift+click. SelectItem and SelectRange set it and ClearSelection clears
        /// it. Removing an item with Ctrl leaves it unchanged, so the anchor can be an item that is
        /// no longer selected.
        /// </summary>
        private TreeItem lastSelectedItem;

        public MultipleSelectionTreeView()
        {
            SelectedItems = new ObservableCollection<TreeItem>();

            // Rows are built from VisibleChildren, while Flatten walks Children and checks
            // IsVisible. Range selection relies on both giving the same rows.
            var template = new HierarchicalDataTemplate(typeof(TreeItem)) { ItemsSource = new Binding(nameof(TreeItem.VisibleChildren)) };
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(TreeItem.Name)));
            template.VisualTree = text;
            ItemTemplate = template;

            var itemStyle = new Style(typeof(TreeViewItem));
            // Two-way, so expanding or collapsing a row in the UI writes back to the item, which
            // Flatten reads.
            itemStyle.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding(nameof(TreeItem.IsExpanded)) { Mode = BindingMode.TwoWay }));
            itemStyle.Setters.Add(new Setter(VisibilityProperty, new Binding(nameof(TreeItem.IsVisible)) { Converter = new BooleanToVisibilityConverter() }));
            // The highlight follows the item data, so every selected item is drawn as selected,
            // not only TreeView's single selected container.
            var selectedTrigger = new DataTrigger { Binding = new Binding(nameof(TreeItem.IsSelected)), Value = true };
            selectedTrigger.Setters.Add(new Setter(BackgroundProperty, SystemColors.HighlightBrush));
            selectedTrigger.Setters.Add(new Setter(ForegroundProperty, SystemColors.HighlightTextBrush));
            itemStyle.Triggers.Add(selectedTrigger);
            ItemContainerStyle = itemStyle;
        }

        public event EventHandler<SelectedItemsChangedEventArgs> SelectedItemsChanged;

        public event EventHandler<ItemDoubleClickedEventArgs> ItemDoubleClicked;

        public ObservableCollection<TreeItem> SelectedItems { get; }

        /// <summary>
        /// Selects the item, first clearing the selection when <paramref name="clearSelection"/>
        /// is true.
        /// </summary>
        public void SelectItem(TreeItem item, bool clearSelection)
        {
            if (clearSelection)
            {
                ClearSelection();
            }

            // A null, unselectable or already selected item adds nothing, but the event is still
            // raised. For example, SelectItem(null, true) clears the selection and reports an
            // empty one.
            if (item != null && item.IsSelectable && !SelectedItems.Contains(item))
            {
                item.IsSelected = true;
                SelectedItems.Add(item);
                lastSelectedItem = item;
            }

            OnSelectedItemsChanged();
        }

        public void ClearSelection()
        {
            // The flags are reset over a copy, and then the collection is cleared.
            foreach (var item in SelectedItems.ToList())
            {
                item.IsSelected = false;
            }

            SelectedItems.Clear();
            lastSelectedItem = null;
        }

        /// <summary>
        /// Gives the keyboard focus to the container of the first selected item, or to the tree.
        /// </summary>
        public bool FocusSelection()
        {
            // The first item in the order of selection. Containers exist only for generated rows,
            // so an item under a collapsed parent falls back to focusing the tree itself.
            var item = SelectedItems.FirstOrDefault();
            var container = item == null ? null : FindContainer(this, item);
            return container?.Focus() ?? Focus();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new MultipleSelectionTreeViewAutomationPeer(this);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // The base runs first, then the clicked element is traced up to its row's item. Clicks
            // outside any row, or on unselectable items, are ignored.
            var item = GetTreeItem(e.OriginalSource as DependencyObject);
            if (item == null || !item.IsSelectable)
            {
                return;
            }

            // The second click of a double-click only raises the event; the first click has
            // already changed the selection.
            if (e.ClickCount == 2)
            {
                ItemDoubleClicked?.Invoke(this, new ItemDoubleClickedEventArgs(item));
                return;
            }

            var modifiers = Keyboard.Modifiers;
            // If the clicked item or any selected item allows only single selection, Ctrl and
            // Shift are ignored and the click acts as a plain click that replaces the selection.
            if (item.AllowOnlySingleSelection || SelectedItems.Any(i => i.AllowOnlySingleSelection))
            {
                modifiers = ModifierKeys.None;
            }

            if ((modifiers & ModifierKeys.Control) != 0)
            {
                // Ctrl toggles the clicked item.
                if (SelectedItems.Contains(item))
                {
                    item.IsSelected = false;
                    SelectedItems.Remove(item);
                    OnSelectedItemsChanged();
                }
                else
                {
                    SelectItem(item, false);
                }
            }
            else if ((modifiers & ModifierKeys.Shift) != 0 && lastSelectedItem != null)
            {
                // Shift with no anchor falls through to the plain-click branch.
                SelectRange(lastSelectedItem, item);
            }
            else if (!(SelectedItems.Count == 1 && SelectedItems[0] == item))
            {
                // A plain click on the only selected item does nothing, so no redundant event is
                // raised.
                SelectItem(item, true);
            }
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);

            // A right click on an item outside the selection selects it, so that its context menu
            // acts on it.
            var item = GetTreeItem(e.OriginalSource as DependencyObject);
            // An item already in the selection leaves it as it is, so a menu opened over a
            // multi-selection acts on all selected items.
            if (item != null && item.IsSelectable && !SelectedItems.Contains(item))
            {
                SelectItem(item, true);
            }
        }

        /// <summary>
        /// Climbs the visual tree for visuals and the logical tree for anything else, such as text
        /// content elements, until it reaches a TreeViewItem. Returns null when there is none or
        /// when its DataContext is not a TreeItem.
        /// </summary>
        internal static TreeItem GetTreeItem(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
            {
                source = source is Visual || source is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            }

            return (source as TreeViewItem)?.DataContext as TreeItem;
        }

        private void SelectRange(TreeItem from, TreeItem to)
        {
            // The rows in display order: visible items, and the children of expanded items only.
            // For example, roots A (expanded, with A1 and A2) and B give A, A1, A2, B. With the
            // anchor at A1, Shift+click on B adds A1, A2 and B.
            var visibleItems = ItemsSource?.OfType<TreeItem>().SelectMany(Flatten).ToList();
            var start = visibleItems?.IndexOf(from) ?? -1;
            var end = visibleItems?.IndexOf(to) ?? -1;
            // If either end is not a displayed row, or there is no ItemsSource, only the clicked
            // item is added.
            if (start < 0 || end < 0)
            {
                SelectItem(to, false);
                return;
            }

            // Works in either direction and adds to the existing selection without clearing it;
            // unselectable rows are skipped.
            foreach (var item in visibleItems.Skip(Math.Min(start, end)).Take(Math.Abs(end - start) + 1).Where(i => i.IsSelectable && !SelectedItems.Contains(i)))
            {
                item.IsSelected = true;
                SelectedItems.Add(item);
            }

            // The anchor moves to the clicked end, so the next Shift+click extends from there.
            lastSelectedItem = to;
            OnSelectedItemsChanged();
        }

        private static System.Collections.Generic.IEnumerable<TreeItem> Flatten(TreeItem item)
        {
            if (!item.IsVisible)
            {
                yield break;
            }

            yield return item;
            if (item.IsExpanded)
            {
                foreach (var child in item.Children.SelectMany(Flatten))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Depth-first search through generated containers only. Rows whose containers were not
        /// generated, such as those under a collapsed parent, are not searched, and the result is
        /// then null.
        /// </summary>
        private static TreeViewItem FindContainer(ItemsControl parent, TreeItem item)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem container)
            {
                return container;
            }

            foreach (var child in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(child) is TreeViewItem childContainer)
                {
                    var found = FindContainer(childContainer, item);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        private void OnSelectedItemsChanged()
        {
            // The list is copied, so handlers get a fixed snapshot.
            SelectedItemsChanged?.Invoke(this, new SelectedItemsChangedEventArgs(SelectedItems.ToList()));
        }
    }
}
