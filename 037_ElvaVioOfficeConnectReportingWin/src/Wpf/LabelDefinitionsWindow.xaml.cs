namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using ElvaVio.OfficeConnect.Reporting.Clients;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;

    /// <summary>
    /// Builds a label expression from the label types of the report: the chosen label is added
    /// at the caret of the expression. The window closes once the view model applied the labels.
    /// </summary>
    public partial class LabelDefinitionsWindow : Window
    {
        private readonly LabelDefinitionsViewModel viewModel;

        public LabelDefinitionsWindow(LabelDefinitionsViewModel viewModel)
        {
            this.viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            InitializeComponent();

            DataContext = viewModel;
            viewModel.UserRequestedWindowClose += HandleUserRequestedWindowClose;
            viewModel.PropertyChanged += HandleViewModelPropertyChanged;
            Loaded += (sender, e) => UpdateTextBoxSelection();
        }

        protected override void OnClosed(EventArgs e)
        {
            viewModel.UserRequestedWindowClose -= HandleUserRequestedWindowClose;
            viewModel.PropertyChanged -= HandleViewModelPropertyChanged;
            base.OnClosed(e);
        }

        private void HandleUserRequestedWindowClose(object sender, EventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// The text box's caret is not a bindable property, so it is kept in step with the view
        /// model here in both directions.
        /// </summary>
        private void LabelExpressionTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            viewModel.LabelExpressionSelectionStart = LabelExpressionTextBox.SelectionStart;
            viewModel.LabelExpressionSelectionLength = LabelExpressionTextBox.SelectionLength;
            viewModel.LabelExpressionSelectedText = LabelExpressionTextBox.SelectedText;
        }

        private void HandleViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LabelDefinitionsViewModel.LabelExpressionSelectionStart)
                || e.PropertyName == nameof(LabelDefinitionsViewModel.LabelExpressionSelectionLength))
            {
                UpdateTextBoxSelection();
            }
        }

        private void UpdateTextBoxSelection()
        {
            var length = LabelExpressionTextBox.Text.Length;
            var start = Math.Min(Math.Max(0, viewModel.LabelExpressionSelectionStart), length);
            var selectionLength = Math.Min(Math.Max(0, viewModel.LabelExpressionSelectionLength), length - start);
            if (LabelExpressionTextBox.SelectionStart != start || LabelExpressionTextBox.SelectionLength != selectionLength)
            {
                LabelExpressionTextBox.Select(start, selectionLength);
            }
        }

        private void LabelTypesTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Only labels can be added; choosing a label type chooses nothing.
            var values = new ObservableCollection<LabelDefinitionInfo>();
            if (e.NewValue is LabelDefinitionInfo label)
            {
                values.Add(label);
            }

            viewModel.SelectedLabelTypeValues = values;
        }

        private void LabelTypesTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (viewModel.AddTokenCommand.CanExecute(null))
            {
                viewModel.AddTokenCommand.Execute(null);
            }
        }
    }
}
