namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ElvaVio.Common;

    public partial class ManageGroupsControl : UserControl
    {
        private readonly ManageGroupsViewModel manageGroupsViewModel;

        /// <summary>
        /// Guards against the loop where a grid selection change writes to the view model and the
        /// resulting PropertyChanged writes back to the grid.
        /// </summary>
        private readonly Suppression updateSelectedItemsSuppression = new Suppression();

        /// <summary>
        /// Enable the usage of bindings for control Datagrid property SelectedItems
        /// This class provide the mechanism to update data grid when the bound property is changed. Please note this is an
        /// issue which exists since .NET framework and DataGrid is not providing built-in support for that.
        /// </summary>
        /// <param name="manageGroupsViewModel">The data context of the user control.</param>
        public ManageGroupsControl(ManageGroupsViewModel manageGroupsViewModel)
        {
            // DataContext and the field are set before InitializeComponent, so bindings already
            // see the view model when the markup loads.
            DataContext = manageGroupsViewModel ?? throw new ArgumentNullException(nameof(manageGroupsViewModel));
            this.manageGroupsViewModel = manageGroupsViewModel;
            InitializeComponent();

            this.manageGroupsViewModel.PropertyChanged += ManageGroupsViewModel_PropertyChanged;

            ReportGroupsGrid.SelectionChanged += ReportGroupsGrid_SelectionChanged;
        }

        // The datagrid change event
        private void ReportGroupsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resume runs in finally so an exception from the setter cannot leave updates
            // suppressed for good.
            updateSelectedItemsSuppression.Suppress();
            try
            {
                manageGroupsViewModel.SelectedItems = ReportGroupsGrid.SelectedItems.OfType<ManageGroupsViewModelItem>();
            }
            finally
            {
                updateSelectedItemsSuppression.Resume();
            }
        }

        // The View Model property change event updates the datagrid when the bound property changes
        private void ManageGroupsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Skips grid updates that this control caused itself; only changes to SelectedItems
            // made from outside are pushed into the grid.
            if (!updateSelectedItemsSuppression.IsSuppressed &&
                e is not null &&
                e.PropertyName?.Equals(nameof(manageGroupsViewModel.SelectedItems), StringComparison.Ordinal) == true)
            {
                // Copied to a list so the grid gets a fixed snapshot rather than a lazy sequence;
                // a null SelectedItems is passed on as null.
                ReportGroupsGrid.SelectedItemsList = manageGroupsViewModel.SelectedItems?.ToList();
            }
        }

        /// <summary>
        /// The report groups data grid is focused for accessibility.
        /// </summary>
        public void SetInitialFocus()
        {
            ReportGroupsGrid.Focus();
        }

        /// <summary>
        /// Save the index while loading the row in the loading row event in the data grid.
        /// </summary>
        /// <param name="sender">Original sender, not used here. We will get the row from event arguments.</param>
        /// <param name="e">Event arguments parameter which is data grid row in our case.</param>
        private void ReportGroupsGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Tag = e.Row.GetIndex();
        }
    }
}
