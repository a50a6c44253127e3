namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using ElvaVio.OfficeConnect.Common;

    /// <summary>
    /// Lists the messages of a <see cref="MessageListViewModel"/>, filtered by the message types
    /// that it shows. Double-clicking a message, or pressing Enter on it, selects its location.
    /// </summary>
    public partial class MessageList : UserControl
    {
        private MessageListViewModel viewModel;

        public MessageList()
        {
            InitializeComponent();

            CloseButton.Content = Strings.CloseButtonText;
            TypeColumn.Header = Strings.MessageTypeColumnHeader;
            MessageColumn.Header = Strings.MessageColumnHeader;
            SheetColumn.Header = Strings.SheetColumnHeader;
            AddressColumn.Header = Strings.AddressColumnHeader;
            DataContextChanged += HandleDataContextChanged;
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribe from the previous view model first, so it can no longer refresh or
            // relabel this control once the data context has moved on.
            if (viewModel != null)
            {
                viewModel.PropertyChanged -= HandleViewModelPropertyChanged;
            }

            viewModel = e.NewValue as MessageListViewModel;
            if (viewModel == null)
            {
                // A data context that is not a MessageListViewModel empties the list. The toggle
                // texts keep the counts they had last.
                MessagesList.ItemsSource = null;
                return;
            }

            var view = new CollectionViewSource { Source = viewModel.Messages }.View;
            // The filter reads the viewModel field when it runs, so a rebuilt view always filters
            // against the current view model's ShowErrors, ShowWarnings and ShowInformation.
            view.Filter = item => item is DocumentMessage message && viewModel.ShouldDisplayMessage(message);
            MessagesList.ItemsSource = view;
            viewModel.PropertyChanged += HandleViewModelPropertyChanged;
            UpdateToggleTexts();
        }

        private void HandleViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(MessageListViewModel.Messages):
                    // A replaced Messages collection needs a new view. Passing the same view model
                    // as old and new value unsubscribes and resubscribes, so the handler stays
                    // attached only once.
                    HandleDataContextChanged(this, new DependencyPropertyChangedEventArgs(DataContextProperty, viewModel, viewModel));
                    break;
                case nameof(MessageListViewModel.ShowErrors):
                case nameof(MessageListViewModel.ShowWarnings):
                case nameof(MessageListViewModel.ShowInformation):
                    (MessagesList.ItemsSource as ICollectionView)?.Refresh();
                    break;
                case nameof(MessageListViewModel.ErrorsCount):
                case nameof(MessageListViewModel.WarningsCount):
                case nameof(MessageListViewModel.InformationCount):
                    UpdateToggleTexts();
                    break;
            }
        }

        /// <summary>
        /// Only called once viewModel is non-null: from the data context handler after its null
        /// check, or from that view model's own events.
        /// </summary>
        private void UpdateToggleTexts()
        {
            ErrorsToggle.Content = string.Format(CultureInfo.CurrentCulture, Strings.ErrorsCountText, viewModel.ErrorsCount);
            WarningsToggle.Content = string.Format(CultureInfo.CurrentCulture, Strings.WarningsCountText, viewModel.WarningsCount);
            InformationToggle.Content = string.Format(CultureInfo.CurrentCulture, Strings.InformationCountText, viewModel.InformationCount);
        }

        private void MessagesListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectLocationOfSelectedMessage();
        }

        private void MessagesListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                SelectLocationOfSelectedMessage();
                // Marked handled so the list does not also process the Enter key.
                e.Handled = true;
            }
        }

        private void SelectLocationOfSelectedMessage()
        {
            // A double-click or Enter with nothing selected does nothing.
            if (viewModel != null && MessagesList.SelectedItem is DocumentMessage message)
            {
                viewModel.SelectLocation(message);
            }
        }
    }
}
