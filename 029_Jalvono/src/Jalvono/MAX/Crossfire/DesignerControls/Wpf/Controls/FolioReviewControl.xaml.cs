/*
 * Code-behind for the results tree. Each selection change takes the first selected tree item, or
 * null if none, and passes it to FolioReviewViewModel.SelectedItemChanged.
 */
using System.Linq;
using System.Windows.Controls;
using ElvaVio.OfficeConnect.ViewModels;
using Jalvono.MAX.Crossfire.DesignerControls.Wpf.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace Jalvono.MAX.Crossfire.DesignerControls.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for FolioReviewControl.xaml
    /// </summary>
    public partial class FolioReviewControl
    {
        public FolioReviewControl()
        {
            InitializeComponent();
        }

        private void FolioReviewTree_ItemChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            // Uses the tree's current SelectedItems rather than the event arguments, so the first
            // item of the whole selection is reported.
            var selectedItem = SelectTreeItem(CrossFireTree.SelectedItems);
            FolioReviewViewModel.SelectedItemChanged(selectedItem);
        }

        /// <summary>
        /// Returns null when the argument is not an IEnumerable&lt;TreeItem&gt; or is empty.
        /// </summary>
        private static TreeItem SelectTreeItem(object SelectedItems)
        {
            var items = SelectedItems as System.Collections.Generic.IEnumerable<TreeItem>;
            
            if (SelectedItems is System.Collections.Generic.IEnumerable<TreeItem>)
            {
                return items.FirstOrDefault();
            }

            return null;
        }
    }
}
