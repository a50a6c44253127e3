namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using ElvaVio.Common;

    /// <summary>
    /// Lists, creates, edits and deletes the connections of a login provider. The dialog result
    /// is true when the view model closes it with a connection to use.
    /// </summary>
    public partial class ManageConnectionsWindow : Window
    {
        private readonly ManageConnectionsViewModel viewModel;

        public ManageConnectionsWindow(ManageConnectionsViewModel viewModel)
        {
            this.viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            InitializeComponent();

            SaveButton.Content = Strings.SaveButtonText;
            EditButton.Content = Strings.EditButtonText;
            DeleteButton.Content = Strings.DeleteButtonText;
            NameLabel.Content = Strings.ConnectionNameLabel;
            UpdateCancelOrCloseButton();

            DataContext = viewModel;
            viewModel.Close += HandleViewModelClose;
            viewModel.ConfirmationMessage += HandleConfirmationMessage;
            viewModel.PropertyChanged += HandleViewModelPropertyChanged;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing with unsaved edits asks first; declining keeps the window open.
            if (DialogResult == null && viewModel.HasUnsavedChanges()
                && MessageBox.Show(this, Strings.DiscardChangesConfirmation, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                e.Cancel = true;
            }

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            viewModel.Close -= HandleViewModelClose;
            viewModel.ConfirmationMessage -= HandleConfirmationMessage;
            viewModel.PropertyChanged -= HandleViewModelPropertyChanged;
            base.OnClosed(e);
        }

        private void HandleViewModelClose(object sender, WindowClosingEventArgs e)
        {
            if (e.CanClose)
            {
                DialogResult = true;
            }
        }

        private void HandleConfirmationMessage(object sender, ConfirmationEventArgs e)
        {
            var buttons = e.IsYesNo ? MessageBoxButton.YesNo : MessageBoxButton.OKCancel;
            var result = MessageBox.Show(this, e.Message, Title, buttons, MessageBoxImage.Question);
            e.Confirmed = result == MessageBoxResult.Yes || result == MessageBoxResult.OK;
        }

        private void HandleViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ManageConnectionsViewModel.IsEditing) || e.PropertyName == nameof(ManageConnectionsViewModel.CancelOrClose))
            {
                UpdateCancelOrCloseButton();
            }
        }

        private void UpdateCancelOrCloseButton()
        {
            CancelOrCloseButton.Content = viewModel.IsEditing ? Strings.CancelButtonText : Strings.CloseButtonText;
        }
    }
}
