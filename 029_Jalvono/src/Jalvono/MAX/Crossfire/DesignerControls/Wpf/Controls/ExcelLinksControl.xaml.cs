/*
 * Code-behind for the workbook-links tree. Once an ExcelLinksViewModel arrives as DataContext, the
 * two context-menu items are bound to its commands, and each receives the tree's selected items. A
 * selection change leaves one item selected by deselecting items whose Value differs from the new
 * selection's. Opening the context menu enables or disables the items from the selected node's
 * type and the document's current selection. Pressing and then moving over a cell-level Range node
 * starts a copy drag, and the view model is told about the node first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using ElvaVio.OfficeConnect.ViewModels;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.DesignerControls.Wpf.ViewModels;
using Jalvono.MAX.Crossfire.Data;
using ElvaVio.OfficeConnect.Reporting.Briterel.Resources;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace Jalvono.MAX.Crossfire.DesignerControls.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for ExcelLinksControl.xaml
    /// </summary>
    public partial class ExcelLinksControl
    {
        /// <summary>
        /// Recomputed each time the context menu opens, from the selected node's type and whether
        /// the document selection is inside a table.
        /// </summary>
        private bool isApplySelectionEnabled;
        private bool isRefreshSourceEnabled;
        /// <summary>
        /// Guards against starting a second drag: DoDragDrop blocks until the drop ends, and the
        /// flag is cleared only after it returns.
        /// </summary>
        private bool isDragging = false;
        /// <summary>
        /// Recorded on left-button press relative to the root element, so later mouse moves can be
        /// measured against it.
        /// </summary>
        private Point startDraggingPosition = new Point();
        private TreeItem selectedItem;

        public ExcelLinksControl()
        {
            InitializeComponent();
            // The commands live on the view model, so they can only be bound once DataContext is
            // set, which may happen after construction.
            DataContextChanged += OnDataContextChanged;
            SetMenuItemHeaderNames();
        }

        private void SetMenuItemHeaderNames()
        {
            this.ApplyToSelectionMenuItem.Header = Strings.MenuItem_ApplyToSelection;
            this.RefreshSourceMenuItem.Header = Strings.MenuItem_RefreshSource;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A cleared DataContext leaves the previously bound commands in place.
            if (e.NewValue == null)
            {
                return;
            }

            if (!(DataContext is ExcelLinksViewModel vm))
            {
                return;
            }

            this.ApplyToSelectionMenuItem.Command = vm.ApplytoSelectionCommand;
            this.ApplyToSelectionMenuItem.CommandParameter = this.ExcelLinksTree.SelectedItems;
            this.RefreshSourceMenuItem.Command = vm.RefreshSourceCommand;
            this.RefreshSourceMenuItem.CommandParameter = this.ExcelLinksTree.SelectedItems;
        }

        private void ExcelLinksTree_ItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            // The first newly selected item becomes the reference; every other selected item whose
            // Value differs is cleared below.
            selectedItem = e.SelectedItems.FirstOrDefault();
            if (this.ExcelLinksTree.TreeItems.Count > 0)
            {
                foreach (var treeItem in this.ExcelLinksTree.TreeItems)
                {
                    // A differing selected top-level item is deselected and the scan stops there;
                    // otherwise that item's descendants are checked.
                    if (treeItem.IsSelected && treeItem.Value != selectedItem.Value)
                    {
                        treeItem.IsSelected = false;
                        break;
                    }

                    DisableSelectedItem(treeItem);
                }
            }
        }

        private void DisableSelectedItem(TreeItem treeItem)
        {
            // Depth-first walk through all descendants, deselecting each one whose Value differs
            // from the reference item's.
            foreach (var item in treeItem.Children)
            {
                if (item.IsSelected && item.Value != selectedItem.Value)
                {
                    item.IsSelected = false;
                }

                DisableSelectedItem(item);
            }
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var treeItem = SelectTreeItem(ExcelLinksTree.SelectedItems);
            // Reset on every opening; when nothing is selected it stays false, while
            // isRefreshSourceEnabled keeps whatever value it had from the last opening.
            isApplySelectionEnabled = false;
            if (treeItem != null)
            {
                if (treeItem.Value != null)
                {
                    if (treeItem.Value is CrossfireLinkTreeItem item)
                    {
                        // Only Range nodes can be applied; folder-like or other node types leave
                        // it disabled.
                        isApplySelectionEnabled = item.MyType == CrossfireLinkTreeItem.NodeType.Range;
                    }
                }

                // Refresh needs at least one top-level item in the tree.
                isRefreshSourceEnabled = ExcelLinksTree.TreeItems.Count > 0;
                IDesignTemplate designTemplate = DocumentData.MyDesignTemplate;
                // A document selection inside a table disables Apply even for a Range node.
                if (designTemplate.CurrentSelectionInsideTable())
                {
                    isApplySelectionEnabled = false;
                }
            }

            ApplyToSelectionMenuItem.IsEnabled = isApplySelectionEnabled;
            RefreshSourceMenuItem.IsEnabled = isRefreshSourceEnabled;
        }

        private void TreeItemMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startDraggingPosition = e.GetPosition(null);
        }

        private void TreeItemMouseMove(object sender, MouseEventArgs e)
        {
            // Drags start only from a node's text, and only for a selected cell-level Range node
            // while the document selection is outside a table.
            if (e.OriginalSource is TextBlock == false)
            {
                return;
            }

            var treeItem = SelectTreeItem(ExcelLinksTree.SelectedItems);
            if (treeItem == null || treeItem.Value == null)
            {
                return;
            }

            if (!(treeItem.Value is CrossfireLinkTreeItem item))
            {
                return;
            }

            if (item.MyType != CrossfireLinkTreeItem.NodeType.Range)
            {
                return;
            }

            if (item.MyRangeInfo == null || !item.MyRangeInfo.IsCellLevel)
            {
                return;
            }

            if (DocumentData.MyDesignTemplate.CurrentSelectionInsideTable())
            {
                return;
            }

            if (!isDragging && sender is MultipleSelectionSearchTree && e.LeftButton == MouseButtonState.Pressed)
            {
                var position = e.GetPosition(null);
                // Movement must exceed the system minimum drag distance on either axis; for
                // example, a press at (100,100) then a move to (100,110) gives diff (0,-10),
                // checked as 10 against the vertical threshold.
                var diff = startDraggingPosition - position;
                if ((Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance) || (Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    isDragging = true;
                    var excelLinkViewModel = this.DataContext as ExcelLinksViewModel;
                    // The view model receives the node before the drag begins; the DataObject
                    // carries only a single-space string.
                    excelLinkViewModel.DragDrop(item);
                    System.Windows.DragDrop.DoDragDrop(this.ExcelLinksTree, new DataObject(" "), DragDropEffects.Copy);
                    isDragging = false;
                }
            }
        }

        /// <summary>
        /// Returns the first selected TreeItem, or null when the argument is not an
        /// IEnumerable&lt;TreeItem&gt;, including when it is null.
        /// </summary>
        private static TreeItem SelectTreeItem(object SelectedItems)
        {
            var items = SelectedItems as System.Collections.Generic.IEnumerable<TreeItem>;
            
            if (SelectedItems is System.Collections.Generic.IEnumerable<TreeItem>)
            {
                return items.FirstOrDefault();
            }

            return null;
        }
    }
}
