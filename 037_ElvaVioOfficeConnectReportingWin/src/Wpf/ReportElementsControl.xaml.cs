/*
 * Wires the element tree's context menu to the commands of a ReportElementsViewModel when that
 * view model arrives as the data context. The wiring runs on each data-context change, so a new
 * view model rewires the menu. Each menu item gets the tree's SelectedItems as its command
 * parameter. Tree selection changes are handed straight to the view model.
 */
namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using System.Windows.Controls;
    using System.Windows;
    using OfficeConnect.Reporting.ViewModels;
    using System.Windows.Data;

    public partial class ReportElementsControl
    {
        public ReportElementsControl()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A cleared (null) data context returns early and keeps the menu wiring already in
            // place.
            if (e.NewValue == null)
            {
                return;
            }

            // A data context of any other type is ignored as well.
            if (DataContext is not ReportElementsViewModel vm)
            {
                return;
            }

            ApplyMenuItem.Command = vm.ApplyCommand;
            ApplyMenuItem.CommandParameter = ElementsTree.SelectedItems;

            ApplyAndExpandMenuItem.Command = vm.ApplyAndExpandContextMenuCommand;
            ApplyAndExpandMenuItem.CommandParameter = ElementsTree.SelectedItems;

            FindMenuItem.Command = vm.FindCommand;
            FindMenuItem.CommandParameter = ElementsTree.SelectedItems;
            // Lets the element tree collection be changed from other threads while the tree is
            // bound to it, under the lock the view model changes it under.
            BindingOperations.EnableCollectionSynchronization(vm.ElementTree, vm.ElementTreeLock);
            // When ApplyGroupsVisible is false, both group items are collapsed and disabled, so
            // neither shows nor runs from the menu.
            if (vm.ApplyGroupsVisible)
            {
                ApplyChildrenGroupMenuItem.Command = vm.ApplyChildrenGroupContextMenuCommand;
                ApplyChildrenGroupMenuItem.CommandParameter = ElementsTree.SelectedItems;
                ApplySelectionGroupMenuItem.Command = vm.ApplySelectionGroupContextMenuCommand;
                ApplySelectionGroupMenuItem.CommandParameter = ElementsTree.SelectedItems;
            }
            else
            {
                ApplyChildrenGroupMenuItem.Visibility = Visibility.Collapsed;
                ApplyChildrenGroupMenuItem.IsEnabled = false;
                ApplySelectionGroupMenuItem.Visibility = Visibility.Collapsed;
                ApplySelectionGroupMenuItem.IsEnabled = false;
            }
        }

        private void ElementsTree_SelectedItemsChanged(object sender, OfficeConnect.Windows.Wpf.SelectedItemsChangedEventArgs e)
        {
            // The cast is unchecked, so this expects a ReportElementsViewModel data context
            // whenever the tree raises the event.
            var viewModel = DataContext as ReportElementsViewModel;
            viewModel.OnTreeSelectionChangedEvent(sender, e);
        }
    }
}
