namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    using System.Windows;

    /// <summary>
    /// The workbook properties dialog, with a tab per <see cref="DocumentPropertiesViewModel"/>
    /// part. The dialog result is true when the user confirms.
    /// </summary>
    public partial class DocumentPropertiesWindow : Window
    {
        public DocumentPropertiesWindow()
        {
            InitializeComponent();
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
