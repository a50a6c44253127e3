namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using System;
    using System.Windows;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using ElvaVio.OfficeConnect.Windows.Wpf;

    /// <summary>
    /// Shows a tree of elements to check. The dialog result is true when the view model closes it
    /// after the user confirmed.
    /// </summary>
    public partial class ElementSelectionWindow : Window
    {
        private readonly ElementSelectionViewModel viewModel;

        public ElementSelectionWindow(ElementSelectionViewModel viewModel)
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
