/*
 * Backs the element selection dialog in one of two modes. Built over a given tree, it only shows
 * those items, with check boxes if asked and an optional validator. Built over a tree manager, it
 * asks the manager for a checkable element tree, subscribes to every item in it, and forwards each
 * check or uncheck to the manager as an added or removed selection. OK closes the dialog only when
 * every validator passes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The element selection dialog: a tree of elements to check. With a tree manager, every
    /// element checked or unchecked is recorded as added to or removed from the selection the
    /// dialog started with.
    /// </summary>
    public class ElementSelectionViewModel
    {
        /// <summary>
        /// Null when built over a given tree; the handler that uses it is attached only in the tree
        /// manager constructor.
        /// </summary>
        private readonly ITreeManager<ITreeItem> treeManager;
        private readonly IEnumerable<IValidator> validators;

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementSelectionViewModel"/> class over a given tree.
        /// </summary>
        public ElementSelectionViewModel(string viewTitle, string instructionText, IEnumerable<TreeItem> treeItems, bool showCheckBoxes, IValidator validator)
        {
            this.ViewTitle = viewTitle;
            this.InstructionText = instructionText;
            // A null tree gives an empty collection rather than a null one.
            this.TreeItems = new ObservableCollection<TreeItem>(treeItems ?? Enumerable.Empty<TreeItem>());
            this.ShowCheckBoxes = showCheckBoxes;
            // Without a validator the list is empty, and Ok then always closes, since All over no
            // items is true.
            this.validators = validator == null ? Enumerable.Empty<IValidator>() : new[] { validator };
            this.OkCommand = new RelayCommand(_ => this.Ok());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementSelectionViewModel"/> class over the
        /// element tree of a data session.
        /// </summary>
        public ElementSelectionViewModel(string viewTitle, string instructionText, ITreeManager<ITreeItem> treeManager, ElementTreeBuildInfo treeBuildInfo, bool hasMultipleTopLevelHierarchies)
        {
            this.ViewTitle = viewTitle;
            this.InstructionText = instructionText;
            this.treeManager = treeManager ?? throw new ArgumentNullException(nameof(treeManager));
            this.HasMultipleTopLevelHierarchies = hasMultipleTopLevelHierarchies;
            // Check boxes are always shown here, because the selection is made by checking items.
            this.ShowCheckBoxes = true;
            this.validators = Enumerable.Empty<IValidator>();

            // Date parts and the relative time node are included, selection is by check, and the
            // roots are expanded only when there is a single top-level hierarchy.
            var options = new ElementTreeOptions<ITreeItem>
            {
                TreeOptions = ElementTreeContentOptions.IncludeDateParts | ElementTreeContentOptions.IncludeRelativeTimeNode,
                SelectionType = ElementTreeSelectionType.Checked,
                ExpandRootNodes = !hasMultipleTopLevelHierarchies
            };
            TreeResultInfo<ITreeItem> result = treeManager.GetTree(treeBuildInfo ?? throw new ArgumentNullException(nameof(treeBuildInfo)), options);
            this.TreeItems = new TreeHelper().BuildTree(result.Tree).Tree;
            // FlattenTree walks the children too, so nested items are subscribed as well as the
            // roots.
            foreach (TreeItem item in this.TreeItems.FlattenTree(i => i.Children))
            {
                item.PropertyChanged += this.TreeItemPropertyChanged;
            }

            this.OkCommand = new RelayCommand(_ => this.Ok());
        }

        public event EventHandler<WindowClosingEventArgs> Close;

        public string ViewTitle { get; }

        public string InstructionText { get; }

        public ObservableCollection<TreeItem> TreeItems { get; }

        public bool ShowCheckBoxes { get; }

        public bool HasMultipleTopLevelHierarchies { get; }

        public ICommand OkCommand { get; }

        private void TreeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores every change other than IsChecked, and items whose value is not an ITreeItem
            // the manager can record.
            if (!string.Equals(e.PropertyName, nameof(TreeItem.IsChecked), StringComparison.Ordinal) || !(sender is TreeItem item) || !(item.Value is ITreeItem treeItem))
            {
                return;
            }

            // IsChecked already holds the new state when the event is raised, so a checked item is
            // added and an unchecked one removed.
            if (item.IsChecked)
            {
                this.treeManager.AddSelectedItem(treeItem);
            }
            else
            {
                this.treeManager.RemoveSelectedItem(treeItem);
            }
        }

        private void Ok()
        {
            // All stops at the first failing validator, and the dialog then stays open without
            // raising Close.
            if (this.validators.All(v => v.Validate()))
            {
                this.Close?.Invoke(this, WindowClosingEventArgs.True);
            }
        }
    }
}
