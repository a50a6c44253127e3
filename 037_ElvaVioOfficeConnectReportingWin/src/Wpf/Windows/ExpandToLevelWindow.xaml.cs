namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf.Windows
{
    using System;
    using System.Windows;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using ElvaVio.OfficeConnect.Windows.Wpf;

    /// <summary>
    /// Chooses the element and level to expand to, with the expand options. The dialog result is
    /// true when the view model closes it after the user confirmed.
    /// </summary>
    public partial class ExpandToLevelWindow : Window
    {
        private ExpandToLevelViewModel viewModel;

        public ExpandToLevelWindow()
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

            viewModel = e.NewValue as ExpandToLevelViewModel;
            if (viewModel != null)
            {
                viewModel.Close += HandleViewModelClose;
            }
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
