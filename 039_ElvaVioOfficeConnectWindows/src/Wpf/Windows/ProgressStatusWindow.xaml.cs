namespace ElvaVio.OfficeConnect.Windows.Wpf.Windows
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using ElvaVio.OfficeConnect.Windows.Wpf.ViewModels;

    /// <summary>
    /// Shows the progress of an operation until its view model is closed. Closing the window
    /// while the operation runs cancels it when it can be cancelled.
    /// </summary>
    public partial class ProgressStatusWindow : Window
    {
        private readonly ProgressStatusViewModel viewModel;

        public ProgressStatusWindow(ProgressStatusViewModel viewModel)
        {
            this.viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            InitializeComponent();

            CancelButton.Content = Strings.CancelButtonText;
            DetailsList.Visibility = viewModel.Details == null ? Visibility.Collapsed : Visibility.Visible;
            DataContext = viewModel;
            viewModel.Closed += HandleViewModelClosed;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!this.viewModel.IsClosed)
            {
                // The window stays until the operation itself finishes; closing only asks for
                // cancellation.
                this.viewModel.Cancel();
                e.Cancel = true;
            }

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            this.viewModel.Closed -= HandleViewModelClosed;
            base.OnClosed(e);
        }

        private void HandleViewModelClosed(object sender, EventArgs e)
        {
            // The operation may finish on another thread, or before the window was shown.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsVisible)
                {
                    Close();
                }
            }));
        }
    }
}
