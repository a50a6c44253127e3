/*
 * Wires the report content tree's context menu to a selection definition view model once one
 * arrives as data context. Each menu item gets a command, the tree's SelectedItems as command
 * parameter, and a visibility bound to its own IsEnabled. Whenever an item's visibility changes,
 * the separators are recomputed. The context menu is cancelled for a selected leaf with no visible
 * custom item. Double-clicking a tree item runs the view command on that item alone.
 */
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    public partial class SelectionDefinitionControl : UserControl
    {
        private SelectionDefinitionViewModel viewModel;

        public SelectionDefinitionControl()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clearing the data context returns early and leaves the previous view model and menu
            // wiring in place.
            if (e.NewValue == null)
            {
                return;
            }
            viewModel = DataContext as SelectionDefinitionViewModel;
            // A data context of any other type stops here, before any menu item is touched.
            if (viewModel == null)
            {
                return;
            }

            // All six items share this one binding. RelativeSource Self makes each item's
            // Visibility follow its own IsEnabled, which WPF sets from the command's CanExecute,
            // so a command that cannot run gives false and the item is collapsed.
            var isEnabledBinding = new System.Windows.Data.Binding
            {
                Path = new PropertyPath("IsEnabled"),
                RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.Self),
                Converter = new BooleanToVisibilityConverter()
            };

            FindMenuItem.Command = viewModel.FindCommand;
            FindMenuItem.CommandParameter = ReportContentTree.SelectedItems;
            FindMenuItem.SetBinding(VisibilityProperty, isEnabledBinding);
            // A visibility change on any of the six items re-runs the separator logic in
            // ContextMenuItemIsVisibleChanged.
            FindMenuItem.IsVisibleChanged += ContextMenuItemIsVisibleChanged;

            ReplaceMenuItem.Command = viewModel.ReplaceCommand;
            ReplaceMenuItem.CommandParameter = ReportContentTree.SelectedItems;
            ReplaceMenuItem.SetBinding(VisibilityProperty, isEnabledBinding);
            ReplaceMenuItem.IsVisibleChanged += ContextMenuItemIsVisibleChanged;

            DeleteMenuItem.Command = viewModel.DeleteCommand;
            DeleteMenuItem.CommandParameter = ReportContentTree.SelectedItems;
            DeleteMenuItem.SetBinding(VisibilityProperty, isEnabledBinding);
            DeleteMenuItem.IsVisibleChanged += ContextMenuItemIsVisibleChanged;

            ViewMenuItem.Command = viewModel.ViewCommand;
            ViewMenuItem.CommandParameter = ReportContentTree.SelectedItems;
            ViewMenuItem.SetBinding(VisibilityProperty, isEnabledBinding);
            ViewMenuItem.IsVisibleChanged += ContextMenuItemIsVisibleChanged;

            SwitchToAbsoluteMenuItem.Command = viewModel.SwitchToAbsoluteCommand;
            SwitchToAbsoluteMenuItem.CommandParameter = ReportContentTree.SelectedItems;
            SwitchToAbsoluteMenuItem.SetBinding(VisibilityProperty, isEnabledBinding);
            SwitchToAbsoluteMenuItem.IsVisibleChanged += ContextMenuItemIsVisibleChanged;

            SwitchToRelativeMenuItem.Command = viewModel.SwitchToRelativeCommand;
            SwitchToRelativeMenuItem.CommandParameter = ReportContentTree.SelectedItems;
            SwitchToRelativeMenuItem.SetBinding(VisibilityProperty, isEnabledBinding);
            SwitchToRelativeMenuItem.IsVisibleChanged += ContextMenuItemIsVisibleChanged;
        }

        private void ContextMenuItemIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Items are grouped in pairs. For example, with Find and View visible the find/replace
            // separator shows, but with Find visible alone it stays collapsed.
            var anyFindReplace = FindMenuItem.IsVisible || ReplaceMenuItem.IsVisible;
            var anyDeleteView = DeleteMenuItem.IsVisible || ViewMenuItem.IsVisible;
            var anyAbsoluteRelative = SwitchToAbsoluteMenuItem.IsVisible || SwitchToRelativeMenuItem.IsVisible;
            FindReplaceSeparator.Visibility = (anyFindReplace && anyDeleteView) ? Visibility.Visible : Visibility.Collapsed;
            // This separator depends only on the absolute/relative pair, not on the delete/view
            // pair above it.
            ViewDeleteSeparator.Visibility = anyAbsoluteRelative ? Visibility.Visible : Visibility.Collapsed;

            var item = ReportContentTree.SelectedItems.FirstOrDefault();
            // With no selection the null-propagated count compared with > 0 gives false, so the
            // calendar separator stays collapsed.
            var hasSelectedChildren = item?.VisibleChildren.Count > 0;
            CalendarSeparator.Visibility = (anyAbsoluteRelative && hasSelectedChildren) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ItemDoubleClicked(object sender, ItemDoubleClickedEventArgs e)
        {
            // The double-clicked item is wrapped in a one-element array in place of the tree
            // selection. CanExecute is checked first, just as the menu hides disabled commands.
            var items = new TreeItem[] { e.Item };
            if (viewModel.ViewCommand.CanExecute(items))
            {
                viewModel.ViewCommand.Execute(items);
            }
        }

        /// <summary>
        /// If the selected item is a leaf element and none of the custom menu items is visible, do not allow the context menu to open.
        /// </summary>
        private void OnItemContextMenuOpenning(object sender, ContextMenuEventArgs e)
        {
            var item = ReportContentTree.SelectedItems.FirstOrDefault();
            // With no selection, item is null and this comparison is false, so the menu opens
            // without checking the custom items.
            var noSelectedChildren = item?.VisibleChildren.Count == 0;
            if (noSelectedChildren)
            {
                var customContextMenuItemsArray = customItems;
                // Only MenuItem entries of customItems are checked, so other entries such as
                // separators are ignored, and an empty list counts as all collapsed.
                var isCollapsed = customContextMenuItemsArray.Items.OfType<MenuItem>().All(i => i.Visibility == Visibility.Collapsed);
                if (isCollapsed)
                {
                    // Marking the opening event handled stops WPF from showing the context menu.
                    e.Handled = true;
                }
            }
        }
    }
}
