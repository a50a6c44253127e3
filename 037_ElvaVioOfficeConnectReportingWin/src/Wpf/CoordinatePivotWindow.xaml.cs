namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using System;
    using System.Windows;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using ElvaVio.OfficeConnect.Windows.Wpf;

    /// <summary>
    /// The view by dialog: the row element and level, and the element type shown in the columns.
    /// The dialog result is true when the view model closes it after the user confirmed.
    /// </summary>
    public partial class CoordinatePivotWindow : Window
    {
        private readonly CoordinatePivotViewModel viewModel;

        public CoordinatePivotWindow(CoordinatePivotViewModel viewModel)
        {
            this.viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            InitializeComponent();

            DataContext = viewModel;
            viewModel.Close += HandleViewModelClose;
        }

        protected override void OnClosed(EventArgs e)
        {
            viewModel.Close -= HandleViewModelClose;
            base.OnClosed(e);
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
