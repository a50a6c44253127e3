namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using System;
    using System.Linq;
    using System.Windows;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using ElvaVio.OfficeConnect.Windows.Wpf;

    /// <summary>
    /// Chooses the elements of a report part to expand, with the expand options. The dialog
    /// result is true when the view model closes it after the user confirmed.
    /// </summary>
    public partial class PartElementSelectionWindow : Window
    {
        private PartElementSelectionViewModel viewModel;

        public PartElementSelectionWindow()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        protected override void OnClosed(EventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.Close -= HandleViewModelClose;
            }

            base.OnClosed(e);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.Close -= HandleViewModelClose;
            }

            viewModel = e.NewValue as PartElementSelectionViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.Close += HandleViewModelClose;

            // The tree starts with the items the part already expands selected.
            var isFirst = true;
            foreach (var item in viewModel.SelectedItems.ToList())
            {
                ElementsTree.SelectItem(item, isFirst);
                isFirst = false;
            }
        }

        private void ElementsTree_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            if (viewModel == null)
            {
                return;
            }

            // Where only one element may be chosen, the one chosen last stays.
            if (!viewModel.AllowMultipleSelection && ElementsTree.SelectedItems.Count > 1)
            {
                ElementsTree.SelectItem(ElementsTree.SelectedItems.Last(), true);
                return;
            }

            viewModel.SelectedItems = ElementsTree.SelectedItems.ToList();
        }

        private void HandleViewModelClose(object sender, WindowClosingEventArgs e)
        {
            if (e.CanClose)
            {
                DialogResult = true;
            }
        }
    }
}
