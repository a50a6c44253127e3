/*
 * Puts a search box above a multiple-selection tree and filters the tree as the user types, by
 * setting each item's IsVisible and opening the ancestors of matches. The tree's selection and
 * double-click events are raised again from this control, with it as sender. The Delete key
 * becomes one ItemDeleted event per deletable selected item, wrapped in group start and complete
 * events when there is more than one. TreeItems and CustomContextMenuItems are dependency
 * properties whose change callbacks push the new value straight into the inner tree. Escape
 * empties the search box and Down moves focus into the tree.
 */
namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ElvaVio.OfficeConnect.ViewModels;
    using ElvaVio.OfficeConnect.Windows.Wpf.Controls;

    /// <summary>
    /// A search box above a <see cref="MultipleSelectionTreeView"/>. Typing in the box shows only
    /// the items that match, with their ancestors; an empty box shows all items again. Items are
    /// matched by <see cref="SearchCommand"/> when one is set, otherwise by their name.
    /// </summary>
    public class MultipleSelectionSearchTree : UserControl
    {
        /// <summary>
        /// Setting this replaces the tree's ItemsSource. The search text is applied only when the
        /// text changes, so a newly set collection is not filtered until the next edit of the box.
        /// </summary>
        public static readonly DependencyProperty TreeItemsProperty =
            DependencyProperty.Register(nameof(TreeItems), typeof(ObservableCollection<TreeItem>), typeof(MultipleSelectionSearchTree),
                new PropertyMetadata(null, (d, e) => ((MultipleSelectionSearchTree)d).tree.ItemsSource = (ObservableCollection<TreeItem>)e.NewValue));

        /// <summary>
        /// A null value removes the tree's context menu. Any other value builds a new menu from its
        /// entries.
        /// </summary>
        public static readonly DependencyProperty CustomContextMenuItemsProperty =
            DependencyProperty.Register(nameof(CustomContextMenuItems), typeof(IEnumerable), typeof(MultipleSelectionSearchTree),
                new PropertyMetadata(null, (d, e) => ((MultipleSelectionSearchTree)d).SetCustomContextMenuItems((IEnumerable)e.NewValue)));

        /// <summary>
        /// There is no change callback. Matches reads the command on each search, so a new command
        /// takes effect at the next text change.
        /// </summary>
        public static readonly DependencyProperty SearchCommandProperty =
            DependencyProperty.Register(nameof(SearchCommand), typeof(ISearchCommand), typeof(MultipleSelectionSearchTree));

        private readonly TextBox searchBox;
        private readonly MultipleSelectionTreeView tree;

        public MultipleSelectionSearchTree()
        {
            searchBox = new TextBox { Margin = new Thickness(0, 0, 0, 4) };
            // Every change of the text runs the filter again over the whole tree.
            searchBox.TextChanged += (sender, e) => ApplySearch(searchBox.Text);
            searchBox.KeyDown += HandleSearchBoxKeyDown;
            DockPanel.SetDock(searchBox, Dock.Top);

            tree = new MultipleSelectionTreeView();
            // The tree's event args are passed on unchanged; only the sender becomes this control.
            tree.SelectedItemsChanged += (sender, e) => SelectedItemsChanged?.Invoke(this, e);
            tree.ItemDoubleClicked += (sender, e) => ItemDoubleClicked?.Invoke(this, e);
            tree.KeyDown += HandleTreeKeyDown;
            tree.ContextMenuOpening += HandleTreeContextMenuOpening;

            var panel = new DockPanel();
            panel.Children.Add(searchBox);
            panel.Children.Add(tree);
            Content = panel;

            // Gives the tree an empty ItemsSource and gives ApplySearch a collection to walk
            // before anything is bound.
            TreeItems = new ObservableCollection<TreeItem>();
        }

        public event EventHandler<SelectedItemsChangedEventArgs> SelectedItemsChanged;

        public event EventHandler<ItemDoubleClickedEventArgs> ItemDoubleClicked;

        /// <summary>
        /// Raised for each item that the user deletes with the Delete key.
        /// </summary>
        public event EventHandler<ItemDeletedEventArgs> ItemDeleted;

        /// <summary>
        /// Raised before the items of a deletion of several items are reported.
        /// </summary>
        public event EventHandler GroupActionStarted;

        /// <summary>
        /// Raised after the items of a deletion of several items were reported.
        /// </summary>
        public event EventHandler GroupActionCompleted;

        /// <summary>
        /// Raised before the custom context menu of an item opens; handling it keeps the menu
        /// closed.
        /// </summary>
        public event ContextMenuEventHandler ItemContextMenuOpening;

        public ObservableCollection<TreeItem> TreeItems
        {
            get => (ObservableCollection<TreeItem>)GetValue(TreeItemsProperty);
            set => SetValue(TreeItemsProperty, value);
        }

        /// <summary>
        /// Menu items and separators shown in the context menu of the tree's items.
        /// </summary>
        public IEnumerable CustomContextMenuItems
        {
            get => (IEnumerable)GetValue(CustomContextMenuItemsProperty);
            set => SetValue(CustomContextMenuItemsProperty, value);
        }

        public ISearchCommand SearchCommand
        {
            get => (ISearchCommand)GetValue(SearchCommandProperty);
            set => SetValue(SearchCommandProperty, value);
        }

        /// <summary>
        /// This is the tree's own live collection, not a snapshot.
        /// </summary>
        public ObservableCollection<TreeItem> SelectedItems => tree.SelectedItems;

        public void SelectItem(TreeItem item, bool clearSelection)
        {
            tree.SelectItem(item, clearSelection);
        }

        public bool SetFocusToTree()
        {
            return tree.FocusSelection();
        }

        public bool SetFocusToSearchBox()
        {
            return searchBox.Focus();
        }

        /// <summary>
        /// The collection is enumerated once, so later changes to it do not reach the menu unless
        /// the property is set again.
        /// </summary>
        private void SetCustomContextMenuItems(IEnumerable items)
        {
            if (items == null)
            {
                tree.ContextMenu = null;
                return;
            }

            var menu = new ContextMenu();
            foreach (var item in items)
            {
                menu.Items.Add(item);
            }

            tree.ContextMenu = menu;
        }

        /// <summary>
        /// Without custom items the tree's menu was set to null, so there is nothing to announce.
        /// </summary>
        private void HandleTreeContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (CustomContextMenuItems == null)
            {
                return;
            }

            ItemContextMenuOpening?.Invoke(this, e);
        }

        private void HandleSearchBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Escape on an empty box is left unhandled so that it can reach other handlers.
            if (e.Key == Key.Escape && searchBox.Text.Length > 0)
            {
                searchBox.Clear();
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                // The key counts as handled only when focus actually moved.
                e.Handled = SetFocusToTree();
            }
        }

        private void HandleTreeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
            {
                return;
            }

            // Items that cannot be deleted are skipped. For example, with three selected items of
            // which one cannot be deleted, two ItemDeleted events are raised inside a group.
            // ToList fixes the list, so handlers that change the selection do not disturb the
            // loop.
            var deletedItems = SelectedItems.Where(i => i.CanBeDeleted).ToList();
            if (deletedItems.Count == 0)
            {
                return;
            }

            e.Handled = true;
            // A single deletion is reported without group events.
            var isGroup = deletedItems.Count > 1;
            if (isGroup)
            {
                GroupActionStarted?.Invoke(this, EventArgs.Empty);
            }

            foreach (var item in deletedItems)
            {
                ItemDeleted?.Invoke(this, new ItemDeletedEventArgs(item));
            }

            if (isGroup)
            {
                GroupActionCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only the top-level items are walked here; the recursive overload reaches the
        /// descendants.
        /// </summary>
        private void ApplySearch(string text)
        {
            var items = TreeItems;
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                ApplySearch(item, text);
            }
        }

        /// <summary>
        /// Shows the item when it or one of its descendants matches; returns whether it is shown.
        /// </summary>
        private bool ApplySearch(TreeItem item, string text)
        {
            // Every child is visited, with no early exit, so each descendant's IsVisible is
            // updated even after a sibling has matched.
            var anyChildShown = false;
            foreach (var child in item.Children)
            {
                anyChildShown |= ApplySearch(child, text);
            }

            // An empty text shows everything. For example, with the text "inv", a parent "Reports"
            // is shown because its child "Invoices" matches, even though "Reports" itself does
            // not.
            var isShown = string.IsNullOrEmpty(text) || anyChildShown || Matches(item, text);
            item.IsVisible = isShown;
            // Items are only opened, never closed here, so clearing the search leaves matched
            // branches expanded.
            if (!string.IsNullOrEmpty(text) && anyChildShown)
            {
                item.IsExpanded = true;
            }

            return isShown;
        }

        /// <summary>
        /// With a command set, the text is not passed to it. Otherwise the match is a
        /// case-insensitive substring test in the current culture, and a null name gives null,
        /// which fails the &gt;= 0 test.
        /// </summary>
        private bool Matches(TreeItem item, string text)
        {
            var searchCommand = SearchCommand;
            return searchCommand != null
                ? searchCommand.Match(item)
                : item.Name?.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }
}
