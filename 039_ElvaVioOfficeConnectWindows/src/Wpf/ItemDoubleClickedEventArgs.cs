/*
 * Event data carrying one double-clicked TreeItem, set once at construction and never null.
 */
using System;
using ElvaVio.OfficeConnect.ViewModels;

namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    public class ItemDoubleClickedEventArgs : EventArgs
    {
        public TreeItem Item { get; }

        public ItemDoubleClickedEventArgs(TreeItem item)
        {
            // A null item throws ArgumentNullException, so handlers can read Item without
            // checking.
            Item = item ?? throw new ArgumentNullException(nameof(item));
        }
    }
}
