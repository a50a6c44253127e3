/*
 * Event data that carries the tree item that moved; the constructor rejects a null item with
 * ArgumentNullException.
 */
using ElvaVio.OfficeConnect.ViewModels;
using System;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class TreeItemMovedEventArgs : EventArgs
    {
        public TreeItemMovedEventArgs(TreeItem item)
        {
            Item = item ?? throw new ArgumentNullException(nameof(item));
        }

        public TreeItem Item { get; }
    }
}
