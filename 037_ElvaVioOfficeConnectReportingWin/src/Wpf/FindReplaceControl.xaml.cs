namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ElvaVio.Common;
    using OfficeConnect.Reporting.ViewModels;
    using OfficeConnect.ViewModels;
    using OfficeConnect.Windows.Wpf;

    /// <summary>
    /// Create a FindReplace control which provides most operations available for search and replace.
    /// </summary>
    public partial class FindReplaceControl
    {
        private FindReplaceViewModel viewModel;

        /// <summary>
        /// Guards against the loop where a tree selection change writes to the view model and the
        /// resulting PropertyChanged selects the items in the tree again.
        /// </summary>
        private readonly Suppression updateSelectedItemsSuppression = new Suppression();

        /// <summary>
        /// Create a FindReplace control which provides most operations available for search and replace.
        /// </summary>
        public FindReplaceControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Perform operations required to before display the control.
        /// </summary>
        /// <param name="viewModel">ViewModel for this control.</param>
        public void Initialize(FindReplaceViewModel viewModel)
        {
            // Throws before anything is subscribed or stored, so a null view model leaves the
            // control unchanged; the view model field is set only after the event is hooked up.
            DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            RegisterViewModelEvents(viewModel);
            this.viewModel = viewModel;
        }

        /// <summary>
        /// Set the initial focus.
        /// </summary>
        /// <returns>If the initial focus was set.</returns>
        public bool SetInitialFocus()
        {
            Focus();
            // Null and empty selections both fall through to the search box; focus goes to the
            // tree only when at least one find item is selected.
            if (viewModel.SelectedFindItems?.Any() == true)
            {
                 return findTree.SetFocusToTree();
            }

            return findTree.SetFocusToSearchBox();
        }

        private void RegisterViewModelEvents(FindReplaceViewModel viewModel)
        {
            // Gets notifications about the viewModel changes, so we can take proper actions in the forms.
            viewModel.PropertyChanged += ViewModelPropertyChanged;
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ordinal comparison against nameof keeps the match exact; any other property name is
            // ignored.
            if (e.PropertyName.Equals(nameof(viewModel.SelectedFindItems), StringComparison.Ordinal) && !updateSelectedItemsSuppression.IsSuppressed)
            {
                // When user resets the find text box, we should select/highlight results again.
                SelectTreeItems(findTree, viewModel.SelectedFindItems);
                // Focus is reset after the selection is reapplied, so it follows the new selection
                // state.
                SetInitialFocus();
            }
            else if (e.PropertyName.Equals(nameof(viewModel.IsReplaceResult), StringComparison.Ordinal))
            {
                // Switching the mode changes only column visibility and width, never the grid's
                // rows.
                if (viewModel.IsReplaceResult)
                {
                    // Results of replace operations have 3 columns.
                    IconColumn.Visibility = Visibility.Visible;
                    MessageColumn.Visibility = Visibility.Visible;
                    SheetColumn.Width = DataGridLength.Auto;
                }
                else
                {
                    // Results of find operations have 1 column and it changes size.
                    IconColumn.Visibility = Visibility.Collapsed;
                    MessageColumn.Visibility = Visibility.Collapsed;
                    // Star width lets the sheet column take the free space once the other two
                    // columns are collapsed.
                    SheetColumn.Width = new DataGridLength(80, DataGridLengthUnitType.Star);
                }
            }
        }

        /// <summary>
        /// When a find happens, all the heightlighted (selected) items are bold, this method change the selected items in view..
        /// </summary>
        /// <param name="treeView">Tree to highlight selection.</param>
        /// <param name="treeItems">All selcted items.</param>
        private static void SelectTreeItems(MultipleSelectionSearchTree treeView, System.Collections.Generic.IEnumerable<TreeItem> treeItems)
        {
            // Materialised once so the count checks and the loop below enumerate the source a
            // single time.
            var arrayOfTreeItems = treeItems.ToArray();
            if (arrayOfTreeItems.Length == 0)
            {
                return;
            }

            // A single item is selected as the first selection without expanding its parents.
            if (arrayOfTreeItems.Length == 1)
            {
                treeView.SelectItem(arrayOfTreeItems[0], true);
                return;
            }

            // Only the first call passes true; later items are added with false. For three items
            // the flags are true, false, false.
            var isFirstSelection = true;
            foreach (var item in arrayOfTreeItems)
            {
                ExpandParent(item);
                treeView.SelectItem(item, isFirstSelection);
                isFirstSelection = false;
            }
        }

        /// <summary>
        /// After a find operation happens, all needed nodes are heightlighted (selected), but all the parents are not expanded,
        /// This method expands all parent of a node.
        /// The caller repeatedly selects all node which contains the title and this we are expanding their parents.
        /// </summary>
        /// <param name="item">Current node that we should expand its parents.</param>
        private static void ExpandParent(TreeItem item)
        {
            // A null item is skipped, so a null entry in the selection does not throw here.
            if (item == null)
            {
                return;
            }

            // Walks up through every ancestor, expanding each one; recursion ends at the root,
            // whose Parent is null.
            if (item.Parent != null)
            {
                item.Parent.IsExpanded = true;
                ExpandParent(item.Parent);
            }
        }

        /// <summary>
        /// This events happens when the rows are loading in toe result grid, we need to bind and recognize each row with the original index in the data model.
        /// </summary>
        /// <param name="sender">Original sender, not used here.</param>
        /// <param name="e">Event arguments contains the current grid row. We bind the index of the data row to a new tag.</param>
        private void ResultRowLoading(object sender, DataGridRowEventArgs e)
        {
            // The tag holds the row's position at load time; rows that are recycled or reloaded
            // get a fresh index when this runs again.
            e.Row.Tag = e.Row.GetIndex();
        }

        /// <summary>
        /// When user double clicks on result find/replace grid it starts navigation to target location.
        /// </summary>
        /// <param name="sender">Original sender, not used here.</param>
        /// <param name="e">Mouse event arguments, not used here.</param>
        private void ResultGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            NavigateToSelectedLocation();
        }

        /// <summary>
        /// When user presses Enter key while focus is on the result data grid,
        /// it starts navigation to the selected location.
        /// </summary>
        /// <param name="sender">Original sender, not used here.</param>
        /// <param name="e">Keyboard event arguments, used to check the pressed key.</param>
        private void ResultGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                NavigateToSelectedLocation();
                // Marked handled only for Return, so other keys keep their default grid behaviour.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Make the location which was bound to the navigate event parameter the latest selected spreadsheet.
        /// </summary>
        private void NavigateToSelectedLocation()
        {
            // Nothing happens when no row is selected or the row is not a DataRowView.
            if (!(ResultGrid.SelectedItem is DataRowView dataRowView))
            {
                return;
            }

            var locationParameter = dataRowView["LocationPart"];
            // CanExecute is checked first, so a location the command rejects is silently ignored.
            if (viewModel.SelectLocationCommand.CanExecute(locationParameter))
            {
                viewModel.SelectLocationCommand.Execute(locationParameter);
            }
        }

        private void FindTree_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            updateSelectedItemsSuppression.Suppress();
            try
            {
                viewModel.SelectedFindItems = findTree.SelectedItems.ToList();
            }
            finally
            {
                updateSelectedItemsSuppression.Resume();
            }
        }

        private void ReplaceTree_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            viewModel.SelectedReplaceItems = replaceTree.SelectedItems.ToList();
        }

        private void FindButton_Click(object sender, RoutedEventArgs e)
        {
            Execute(viewModel.FindNextCommand, viewModel.FindParameter);
        }

        private void FindAllButton_Click(object sender, RoutedEventArgs e)
        {
            Execute(viewModel.FindAllCommand, viewModel.FindParameter);
        }

        private void ReplaceButton_Click(object sender, RoutedEventArgs e)
        {
            Execute(viewModel.ReplaceCommand, viewModel.ReplaceParameter);
        }

        private void ReplaceAllButton_Click(object sender, RoutedEventArgs e)
        {
            Execute(viewModel.ReplaceAllCommand, viewModel.ReplaceParameter);
        }

        /// <summary>
        /// The parameters are read when the button is pressed, so they hold the current scope and
        /// selections.
        /// </summary>
        private static void Execute(ICommand command, object parameter)
        {
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
