namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using System.Collections.Generic;
    using ElvaVio.OfficeConnect.ViewModels;

    /// <summary>
    /// The selection of a multiple selection tree after it changed.
    /// </summary>
    public class SelectedItemsChangedEventArgs : EventArgs
    {
        public SelectedItemsChangedEventArgs(IEnumerable<TreeItem> selectedItems)
        {
            SelectedItems = selectedItems ?? throw new ArgumentNullException(nameof(selectedItems));
        }

        public IEnumerable<TreeItem> SelectedItems { get; }
    }
}
