/*
 * Code-behind for a WPF control where the user arranges dimensions among three lists: available,
 * vertical axis (yAxis) and horizontal axis (xAxis). Dimensions move by drag and drop, and up/down
 * buttons reorder the vertical list. A left-button press records startPoint. Moving past the
 * system drag distance packs the item's DimensionListInfo into a DataObject under "dimension",
 * tagged with "dragSource". Drag-enter handlers read that tag to switch AllowDrop on the lists,
 * and preview-drop handlers edit the view model's collections, then pass the dimension name to a
 * view-model method. SetViewModel has to run first, since most handlers dereference ViewModel
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using TaskPaneAP = ElvaVio.Planning.ExcelAddIn.TaskPane;


namespace ElvaVio.Planning.ExcelAddIn.TaskPane
{
    public partial class APTreeView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Mouse position at the last left-button press on either source list, taken relative to
        /// the window; both mouse-move handlers measure drag distance from it.
        /// </summary>
        private Point startPoint;

        /// <summary>
        /// Set only through SetViewModel; the button and drag handlers all work against this
        /// instance.
        /// </summary>
        private APTreeViewModel ViewModel { get; set; }

        public APTreeView()
        {
            this.InitializeComponent();
        }

        public void SetViewModel(APTreeViewModel viewModel)
        {
            // A null argument throws here, before DataContext is touched, so the control never
            // ends up half-configured.
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            // Pointing DataContext at the same object makes the XAML bindings and these handlers
            // share one set of collections.
            DataContext = viewModel;
        }

        public void CubeDimSwapAxesButton_Click(Object sender, RoutedEventArgs e)
        {
            // The null-conditional call makes the click a no-op while no view model has been set.
            ViewModel?.PivotCubeSheetAxes();
        }

        public void CubeDimResetToDefaultButton_Click(Object sender, RoutedEventArgs e)
        {
            ViewModel.ResetCubeSheetToDefaultState();
        }

        #region Drag Drop
        private void AvailableDimensionsPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The Preview (tunnelling) event runs before the ListView handles the press, so the
            // point is captured even when the press also changes selection.
            startPoint = e.GetPosition(null);
        }

        private void VerticalAxisDimensionsPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
        }

        private void AvailableDimensionsMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector _diff = startPoint - mousePos;
            // A drag starts only while the left button stays down and the pointer has moved beyond
            // the system minimum on either axis. For example, with a minimum of 4, a horizontal
            // move of 5 pixels starts a drag even if the vertical move is 0.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(_diff.X) > SystemParameters.MinimumHorizontalDragDistance || 
                    Math.Abs(_diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    ListView listView = sender as ListView;
                    // The hit element is usually something inside the item template, so the walk
                    // climbs to its ListViewItem; a press on empty list space yields null and no
                    // drag.
                    ListViewItem listViewItem = FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
                    if(listView != null && listViewItem != null && listView.ItemContainerGenerator != null)
                    {
                        // ItemFromContainer maps the visual container back to its bound
                        // DimensionListInfo.
                        DimensionListInfo dimensionSelected = (DimensionListInfo)listView.ItemContainerGenerator.ItemFromContainer(listViewItem);
                        DataObject dragData = new DataObject("dimension", dimensionSelected);
                        // The tag records which list the drag began in, so the drag-enter handlers
                        // can decide which targets accept the drop.
                        dragData.SetData("dragSource", "AvailableDimensionsList");

                        // Initialize the drag & drop operation
                        DragDrop.DoDragDrop(listViewItem, dragData, DragDropEffects.Move);
                    }
                }
            }
        }

        private void VerticalAxisDimensionsMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector _diff = startPoint - mousePos;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(_diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(_diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    ListView listView = sender as ListView;
                    ListViewItem listViewItem = FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
                    // Requiring more than one item means the last remaining vertical dimension
                    // cannot be dragged out of the vertical list.
                    if (listView != null && listViewItem != null && listView.ItemContainerGenerator != null && 
                        listView.ItemContainerGenerator.Items.Count > 1)
                    {
                        DimensionListInfo dimensionSelected = (DimensionListInfo)listView.ItemContainerGenerator.ItemFromContainer(listViewItem);
                        DataObject dragData = new DataObject("dimension", dimensionSelected);
                        // The tag value differs from the list's control name, and the drag-enter
                        // handlers compare against this exact string.
                        dragData.SetData("dragSource", "yDimensionsList");
                        
                        // Initialize the drag & drop operation
                        DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);
                    }
                }
            }
        }

        private void AvailableDimensionsDragEnter(object sender, DragEventArgs e)
        {
            // Effects is set to Move only when the data lacks "dimension" or the event came from
            // the list itself.
            if (!e.Data.GetDataPresent("dimension") || sender == e.Source)
            {
                e.Effects = DragDropEffects.Move;
                String dragSource = (string)e.Data.GetData("dragSource");
                // A drag from the vertical list may land back in the available list. Any other
                // source, including the available list itself, blocks drops there and opens both
                // axis lists.
                if (string.Equals(dragSource, "yDimensionsList", StringComparison.CurrentCulture))
                {
                    this.AvailableDimensionsList.AllowDrop = true;
                }
                else
                {
                    this.AvailableDimensionsList.AllowDrop = false;
                    this.yAxisDimensionsList.AllowDrop = true;
                    this.xAxisDimensionsList.AllowDrop = true;
                }
            }
        }

        private void AvailableDimensionsPreviewDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("dimension"))
            {
                // When the view model refuses changes, the event is marked handled and the
                // collections stay untouched.
                if (!ViewModel.CanModifyCubeViewState())
                {
                    e.Handled = true;
                }
                else
                { 
                    DimensionListInfo droppedData = e.Data.GetData("dimension") as DimensionListInfo;
                    // The dimension rejoins the available list and leaves the vertical list if it
                    // was there. The view model then updates its own vertical axis by name.
                    this.ViewModel.AvailableDimensions.Add(droppedData);
                    if (this.ViewModel.VerticalDimensions.Contains(droppedData))
                    {
                        this.ViewModel.VerticalDimensions.Remove(droppedData);
                    }
                    this.ViewModel.RemoveVerticalCubeDimension(droppedData.Name);
                }
            }
        }

        private void HorizontalAxisDimensionsDragEnter(object sender, DragEventArgs e)
        {
            // Unlike the other drag-enter handlers, AllowDrop is updated before the data check, on
            // every drag entry.
            String dragSource = (string)e.Data.GetData("dragSource");
            if (string.Equals(dragSource, "AvailableDimensionsList", StringComparison.CurrentCulture))
            {
                this.xAxisDimensionsList.AllowDrop = true;
            }
            else
            {
                this.xAxisDimensionsList.AllowDrop = false;
                this.AvailableDimensionsList.AllowDrop = true;
            }

            if (!e.Data.GetDataPresent("dimension") || sender == e.Source)
            {
                e.Effects = DragDropEffects.Move;
            }
        }

        private void HorizontalAxisDimensionsPreviewDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("dimension"))
            {
                if (!ViewModel.CanModifyCubeViewState())
                {
                    e.Handled = true;
                }
                else
                {
                    DimensionListInfo droppedData = e.Data.GetData("dimension") as DimensionListInfo;
                    // The horizontal axis holds one dimension, and the first element is read
                    // unconditionally, so this list must not be empty at drop time.
                    DimensionListInfo horizonatlDimension = this.ViewModel.HorizontalDimensions.ElementAt(0);
                    // Swap example: horizontal [Time], Region dropped from available. Time returns
                    // to available, horizontal becomes [Region], Region leaves available, and
                    // SetHorizontalCubeDimension("Region") runs.
                    this.ViewModel.AvailableDimensions.Add(horizonatlDimension);
                    this.ViewModel.HorizontalDimensions.Clear();
                    this.ViewModel.HorizontalDimensions.Add(droppedData);
                    this.ViewModel.AvailableDimensions.Remove(droppedData);
                    this.ViewModel.SetHorizontalCubeDimension(droppedData.Name);
                }
            }
        }

        private void VerticalAxisDimensionsDragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent("dimension") || sender == e.Source)
            {
                e.Effects = DragDropEffects.Move;
                String dragSource = (string)e.Data.GetData("dragSource");
                // Drops onto the vertical list are allowed only from the available list. A drag
                // started in the vertical list closes it and opens the other two lists.
                if (string.Equals(dragSource, "AvailableDimensionsList", StringComparison.CurrentCulture))
                {
                    this.yAxisDimensionsList.AllowDrop = true;
                }
                else
                {
                    this.yAxisDimensionsList.AllowDrop = false;
                    this.AvailableDimensionsList.AllowDrop = true;
                    this.xAxisDimensionsList.AllowDrop = true;
                }
            }
        }

        private void VerticalAxisDimensionsPreviewDrop(object sender, DragEventArgs e)
        {

            if (e.Data.GetDataPresent("dimension"))
            {
                if (!ViewModel.CanModifyCubeViewState())
                {
                    e.Handled = true;
                }
                else
                { 
                    DimensionListInfo droppedData = e.Data.GetData("dimension") as DimensionListInfo;

                    // The dropped dimension is appended at the end of the vertical order.
                    this.ViewModel.VerticalDimensions.Add(droppedData);
                    this.ViewModel.AvailableDimensions.Remove(droppedData);
                    this.ViewModel.AddVerticalCubeDimension(droppedData.Name);
                }
            }
        }
        #endregion Drag Drop

        #region Sort Vertical Dimensions
        private void VerticalAxisDimensionsSelected(object sender, RoutedEventArgs e)
        {
            var listView = (ListView)sender;
            // While the active cube sheet reports changes, the move buttons keep whatever enabled
            // state they last had.
            if (!ViewModel.ActiveCubeSheetContainsChanges())
            {
                EnableDisableVerticalAxisMoveButtons(listView);
            }
        }

        private void EnableDisableVerticalAxisMoveButtons(ListView listView)
        {

            // Traced with three items: index 0 enables only down, index 1 enables both, index 2
            // enables only up. With a single item, no branch matches and both buttons stay as they
            // were.
            if (listView.SelectedIndex > 0 && listView.SelectedIndex < listView.Items.Count - 1 )
            {
                yAxisDimensionListmoveDown.IsEnabled = true;
                yAxisDimensionListmoveUp.IsEnabled = true;
            }
            else if (listView.SelectedIndex < listView.Items.Count - 1)
            {
                yAxisDimensionListmoveDown.IsEnabled = true;
                yAxisDimensionListmoveUp.IsEnabled = false;
            }
            else if (listView.SelectedIndex > 0)
            {
                yAxisDimensionListmoveUp.IsEnabled = true;
                yAxisDimensionListmoveDown.IsEnabled = false;
            }
        }

        private void VerticalDimensionsMoveUpClick(object sender, RoutedEventArgs e)
        {
            DimensionListInfo selectedItem = yAxisDimensionsList.SelectedItem as DimensionListInfo;
            if (selectedItem != null)
            {
                int index = this.ViewModel.VerticalDimensions.IndexOf(selectedItem);
                if (index > 0)
                {
                    // Example: [A, B, C] with C selected (index 2) becomes [A, C, B].
                    this.ViewModel.VerticalDimensions.Remove(selectedItem);
                    this.ViewModel.VerticalDimensions.Insert(index - 1, selectedItem);
                    // Removing the selected item from the bound collection drops the ListView's
                    // selection, so it is restored before the buttons are recomputed.
                    yAxisDimensionsList.SelectedItem = selectedItem;
                    EnableDisableVerticalAxisMoveButtons(yAxisDimensionsList);

                    // The view model is told after the local collection has been reordered, and it
                    // moves the dimension by name.
                    this.ViewModel.MoveVerticalCubeDimensionUp(selectedItem.Name);
                }
            }
        }

        private void VerticalDimensionsMoveDownClick(object sender, RoutedEventArgs e)
        {
            DimensionListInfo selectedItem = yAxisDimensionsList.SelectedItem as DimensionListInfo;
            if (selectedItem != null)
            {
                int index = this.ViewModel.VerticalDimensions.IndexOf(selectedItem);
                // The bound check keeps the last item in place, so Insert never goes past the end.
                if (index < this.ViewModel.VerticalDimensions.Count - 1)
                {
                    this.ViewModel.VerticalDimensions.Remove(selectedItem);
                    this.ViewModel.VerticalDimensions.Insert(index + 1, selectedItem);
                    yAxisDimensionsList.SelectedItem = selectedItem;
                    EnableDisableVerticalAxisMoveButtons(yAxisDimensionsList);

                    this.ViewModel.MoveVerticalCubeDimensionDown(selectedItem.Name);
                }
            }
        }
        #endregion Sort Vertical Dimensions

        /// <summary>
        /// Climbs the visual tree from the given element, returning the element itself if it
        /// already has type T. The result is null when the root is passed without a match.
        /// </summary>
        private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }
    }
}
