/*
 * Forwards the filter panel's user actions to the ReportFiltersViewModel in the data context. The
 * add button opens filter selection, the tree's group-action start and end events are passed on as
 * a pair, and a deleted tree item is removed as a filter. Each handler does nothing when the data
 * context is another type.
 */
namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using System.Windows.Controls;
    using System.Windows;
    using OfficeConnect.Reporting.ViewModels;
    using System;

    public partial class ReportFiltersControl
    {
        public ReportFiltersControl()
        {
            InitializeComponent();
        }

        private void AddButtonClicked(object sender, RoutedEventArgs e)
        {
            if (DataContext is ReportFiltersViewModel viewModel)
            {
                viewModel.ShowFilterSelection();
            }
        }

        private void TreeGroupActionStarted(object sender, EventArgs e)
        {
            (DataContext as ReportFiltersViewModel)?.HandleGroupActionStarted();
        }

        private void TreeGroupActionCompleted(object sender, EventArgs e)
        {
            (DataContext as ReportFiltersViewModel)?.HandleGroupActionCompleted();
        }

        private void TreeItemDeleted(object sender, OfficeConnect.Windows.Wpf.Controls.ItemDeletedEventArgs e)
        {
            (DataContext as ReportFiltersViewModel)?.DeleteFilter(e.Item);
        }
    }
}
