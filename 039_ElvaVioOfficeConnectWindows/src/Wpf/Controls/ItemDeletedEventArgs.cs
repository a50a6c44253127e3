namespace ElvaVio.OfficeConnect.Windows.Wpf.Controls
{
    using System;
    using ElvaVio.OfficeConnect.ViewModels;

    /// <summary>
    /// A tree item that the user deleted.
    /// </summary>
    public class ItemDeletedEventArgs : EventArgs
    {
        public ItemDeletedEventArgs(TreeItem item)
        {
            Item = item ?? throw new ArgumentNullException(nameof(item));
        }

        public TreeItem Item { get; }
    }
}
