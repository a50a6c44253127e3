using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.ViewModels;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.DesignerControls.Wpf.Interfaces;

namespace Jalvono.MAX.Crossfire.DesignerControls.Wpf.ViewModels
{
    /// <summary>
    /// View model of the workbook links tab: the tree of the linked workbooks with their sheets and
    /// linkable ranges, and the commands that apply a range to the document selection or reload a
    /// workbook.
    /// </summary>
    public class ExcelLinksViewModel : INotifyPropertyChanged, IUCCrossfireLinksView
    {
        /// <summary>
        /// The kind of drag started from the tree, handed to the drag and drop tracker.
        /// </summary>
        private const string DragDropCommandDescription = "ExcelLink";

        private readonly DocumentContainerIdentity documentContainerIdentity;

        public ExcelLinksViewModel(DocumentContainerIdentity documentContainerIdentity)
        {
            this.documentContainerIdentity = documentContainerIdentity ?? throw new ArgumentNullException(nameof(documentContainerIdentity));
            this.ApplytoSelectionCommand = new ApplyToSelectionCommand(this);
            this.RefreshSourceCommand = new RefreshSourceCommand(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// One root item for each linked workbook.
        /// </summary>
        public ObservableCollection<TreeItem> TreeItems { get; } = new ObservableCollection<TreeItem>();

        public IExcelLinkManager ExcelLinkManager { get; } = new ExcelLinkManager();

        public ICommand ApplytoSelectionCommand { get; }

        public ICommand RefreshSourceCommand { get; }

        /// <summary>
        /// Shows a loaded workbook in the tree, replacing the earlier tree of the same workbook.
        /// </summary>
        public void AddToTree(CrossfireLinkTreeItem treeItem)
        {
            if (treeItem == null)
            {
                throw new ArgumentNullException(nameof(treeItem));
            }

            TreeItem existing = this.TreeItems.FirstOrDefault(t => t.Value is CrossfireLinkTreeItem root && root.MyHeader != null && root.MyHeader.SpecialEquals(treeItem.MyHeader));
            TreeItem newItem = CreateTreeItem(treeItem, null);
            if (existing != null)
            {
                this.TreeItems[this.TreeItems.IndexOf(existing)] = newItem;
            }
            else
            {
                this.TreeItems.Add(newItem);
            }

            newItem.IsExpanded = true;
            this.OnPropertyChanged(nameof(this.TreeItems));
        }

        /// <summary>
        /// Links the range of the selected tree item to the selection of the document.
        /// </summary>
        public void ApplyToSelection(TreeItem selectedItem)
        {
            if (selectedItem?.Value is CrossfireLinkTreeItem item)
            {
                this.ExcelLinkManager.ApplyDataToSelection(item, GetRoot(selectedItem));
            }
        }

        /// <summary>
        /// Reloads the workbook of the selected tree item.
        /// </summary>
        public void RefreshSource(TreeItem selectedItem)
        {
            if (selectedItem != null)
            {
                this.ExcelLinkManager.RefreshSourceForSelectedItem(GetRoot(selectedItem));
            }
        }

        /// <summary>
        /// Starts dragging the range of a tree item into the document.
        /// </summary>
        public void DragDrop(CrossfireLinkTreeItem item)
        {
            WordControlsInteractionManager.TheMgr.BeginDragDrop(new LinkItemInfo(item, this.documentContainerIdentity), DragDropCommandDescription);
        }

        private static CrossfireLinkTreeItem GetRoot(TreeItem treeItem)
        {
            while (treeItem.Parent != null)
            {
                treeItem = treeItem.Parent;
            }

            return treeItem.Value as CrossfireLinkTreeItem;
        }

        private static TreeItem CreateTreeItem(CrossfireLinkTreeItem item, TreeItem parent)
        {
            var treeItem = parent == null ? new TreeItem(item.DisplayName, item) : new TreeItem(item.DisplayName, item, parent);
            foreach (CrossfireLinkTreeItem child in item.MyChildren)
            {
                treeItem.Children.Add(CreateTreeItem(child, treeItem));
            }

            return treeItem;
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
