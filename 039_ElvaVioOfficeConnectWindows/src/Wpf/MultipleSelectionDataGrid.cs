/*
 * Exposes a DataGrid's multi-row selection as a list property that binds two-way by default. Each
 * selection change pushes the grid's SelectedItems into that property. Assigning a different
 * non-null list instead selects each matching row, scrolling to any row not yet created, and then
 * stores the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    public class MultipleSelectionDataGrid : DataGrid
    {
        public MultipleSelectionDataGrid() : base()
        {
            SelectionChanged += CustomDataGridSelectionChanged;
        }

        private void CustomDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the stored value is already this collection, the setter skips the row loop and
            // only stores it.
            SelectedItemsList = SelectedItems;
        }
        public static readonly DependencyProperty SelectedItemsListProperty =
            DependencyProperty.Register(nameof(SelectedItemsList), typeof(IList),
            typeof(MultipleSelectionDataGrid), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public IList SelectedItemsList
        {
            get => (IList)GetValue(SelectedItemsListProperty);
            set
            {
                if (value != SelectedItemsList && value != null)
                {
                    foreach (object item in value)
                    {
                        var row = ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                        if (row == null)
                        {
                            // An off-screen item may have no row container yet; scrolling to it
                            // lets the second lookup find one, and items still without a row stay
                            // unselected.
                            ScrollIntoView(item);
                            row = ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                        }
                        if (row != null)
                        {
                            row.Focus();
                            row.IsSelected = true;
                        }
                    }
                }
                // Runs even for null or an unchanged list, so null clears the property without
                // changing which rows are selected.
                SetValue(SelectedItemsListProperty, value);
            }
        }
    }
}
