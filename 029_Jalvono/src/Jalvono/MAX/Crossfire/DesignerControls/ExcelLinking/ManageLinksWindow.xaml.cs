/*
 * Hosts ManageLinksViewModel as its data context and turns grid events into calls on the view
 * model's commands. Checkbox clicks send "True" or "False" to SelectedItemCommand. Hyperlink
 * clicks and formatting changes send a DataGridCellInfo built from the clicked element's row data
 * and its enclosing grid column. Show sets the native owner handle and then opens the window
 * modeless or modal.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    /// <summary>
    /// The link manager window: the links of the document and the operations on them.
    /// </summary>
    public partial class ManageLinksWindow : Window
    {
        private readonly ManageLinksViewModel viewModel;

        public ManageLinksWindow(ManageLinksViewModel viewModel, string activeSheetName)
        {
            this.viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            InitializeComponent();
            this.DataContext = viewModel;
            // The title fills the sheet name into a format string from the resources.
            this.Title = string.Format(CultureInfo.CurrentCulture, ElvaVio.OfficeConnect.Reporting.Briterel.Resources.Resources.LinkManagerTitleFormat, activeSheetName);
        }

        /// <summary>
        /// Shows the window over the window of the given handle, without (modeless) or with waiting
        /// for it to close.
        /// </summary>
        public void Show(IntPtr ownerHandle, bool modeless)
        {
            // The owner is set before showing, so the window stays over the host window whose
            // handle is given.
            new WindowInteropHelper(this).Owner = ownerHandle;
            if (modeless)
            {
                this.Show();
            }
            else
            {
                this.ShowDialog();
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnItemCheckBoxClick(object sender, RoutedEventArgs e)
        {
            bool isChecked = ((CheckBox)sender).IsChecked == true;
            // Invariant culture gives the fixed strings "True" and "False" whatever the user's
            // language.
            this.viewModel.SelectedItemCommand.Execute(isChecked.ToString(CultureInfo.InvariantCulture));
        }

        private void OnHyperLinkClick(object sender, MouseButtonEventArgs e)
        {
            var cell = this.GetCellInfo((FrameworkElement)sender);
            // The command is given an array holding the one clicked cell.
            this.viewModel.HyperLinkClickCommand.Execute(new[] { cell });
        }

        private void OnFormattingSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            // The first selection is the binding showing the current option, not a change.
            if (!comboBox.IsLoaded || !(comboBox.SelectedItem is string option))
            {
                return;
            }

            // The arguments go in order: the chosen option first, then the cell of the row it
            // belongs to.
            this.viewModel.FormattingOptionChangeCommand.Execute(new object[] { option, this.GetCellInfo(comboBox) });
        }

        private DataGridCellInfo GetCellInfo(FrameworkElement element)
        {
            var cell = FindParent<DataGridCell>(element);
            // The element's DataContext is the row's item. The column is null when no DataGridCell
            // lies above the element.
            return new DataGridCellInfo(element.DataContext, cell?.Column);
        }

        private static T FindParent<T>(DependencyObject child)
            where T : DependencyObject
        {
            // The walk starts at the element itself and returns it if it is already a T. It
            // returns null once the visual tree runs out.
            while (child != null && !(child is T))
            {
                child = System.Windows.Media.VisualTreeHelper.GetParent(child);
            }

            return child as T;
        }
    }
}
