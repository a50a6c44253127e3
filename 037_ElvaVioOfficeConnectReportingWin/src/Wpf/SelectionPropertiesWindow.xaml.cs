namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using System.Windows;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.ViewModels;

    /// <summary>
    /// Shows the suppression properties of the selected rows or columns; each may be left to the
    /// workbook settings. The dialog result is true when the user confirms.
    /// </summary>
    public partial class SelectionPropertiesWindow : Window
    {
        public SelectionPropertiesWindow()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Columns are hidden or shown when columns are selected; rows otherwise.
            var isColumn = (e.NewValue as SelectionPropertiesViewModel)?.LocationType == LocationType.Column;
            HideZeroRadioButton.Content = HideNullRadioButton.Content = isColumn ? Strings.HideColumnLabel : Strings.HideRowLabel;
            ShowZeroRadioButton.Content = ShowNullRadioButton.Content = isColumn ? Strings.ShowColumnLabel : Strings.ShowRowLabel;
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
