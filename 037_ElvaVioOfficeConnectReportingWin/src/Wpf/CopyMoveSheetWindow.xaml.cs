namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;
    using ElvaVio.OfficeConnect.Windows.Wpf;

    /// <summary>
    /// The move or copy dialog for report sheets: the book they go to (or a new book), the sheet
    /// they go before (or the end) and whether they are copied. The dialog result is true when
    /// the view model closes it after the user confirmed.
    /// </summary>
    public partial class CopyMoveSheetWindow : Window
    {
        private CopyMoveSheetViewModel viewModel;

        public CopyMoveSheetWindow()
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

            viewModel = e.NewValue as CopyMoveSheetViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.Close += HandleViewModelClose;

            // The first entry stands for a new book, which the view model knows as no book.
            var selectedBook = viewModel.SelectedBook;
            BooksDropdown.Items.Clear();
            BooksDropdown.Items.Add(Strings.CopyMoveSheetNewBookPlaceholder);
            foreach (var book in viewModel.Books)
            {
                BooksDropdown.Items.Add(book);
            }

            BooksDropdown.SelectedIndex = string.IsNullOrEmpty(selectedBook) ? 0 : Math.Max(0, BooksDropdown.Items.IndexOf(selectedBook));
        }

        private void BooksDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (viewModel == null || BooksDropdown.SelectedIndex < 0)
            {
                return;
            }

            viewModel.SelectedBook = BooksDropdown.SelectedIndex == 0 ? null : (string)BooksDropdown.SelectedItem;

            // The last entry stands for the end of the book, which the view model knows as no sheet.
            SheetsList.Items.Clear();
            foreach (var sheet in viewModel.Sheets)
            {
                SheetsList.Items.Add(sheet);
            }

            SheetsList.Items.Add(Strings.CopyMoveSheetMoveToEndPlaceholder);
            SheetsList.SelectedIndex = 0;
        }

        private void SheetsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (viewModel == null || SheetsList.SelectedIndex < 0)
            {
                return;
            }

            viewModel.BeforeSheet = SheetsList.SelectedIndex == SheetsList.Items.Count - 1 ? null : (string)SheetsList.SelectedItem;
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
