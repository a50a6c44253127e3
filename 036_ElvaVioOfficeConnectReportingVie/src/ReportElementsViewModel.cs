using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The elements tab of the task pane: the element tree of the data instance, the elements the
    /// user has selected in it, and the commands that apply them to the selected cells.
    /// </summary>
    public class ReportElementsViewModel : INotifyPropertyChanged
    {
        private readonly object treeLock = new object();
        private readonly ITreeActionsManager treeActionsManager;
        private readonly ITreeManager<ITreeItem> treeProvider;
        private readonly ApplicationSession applicationSession;
        private IList<TreeItem> selectedItems = new List<TreeItem>();

        public ReportElementsViewModel(
            ITreeActionsManager treeActionsManager,
            ITreeManager<ITreeItem> treeProvider,
            IExploreViewModel exploreViewModel,
            ProductFeatures supportedFeatures,
            ApplicationSession applicationSession)
        {
            this.treeActionsManager = Throw.IfNull(treeActionsManager, nameof(treeActionsManager));
            this.treeProvider = Throw.IfNull(treeProvider, nameof(treeProvider));
            Throw.IfNull(exploreViewModel, nameof(exploreViewModel));
            this.applicationSession = Throw.IfNull(applicationSession, nameof(applicationSession));

            this.ApplyGroupsVisible = (supportedFeatures & ProductFeatures.ReportGroups) == ProductFeatures.ReportGroups;
            this.ApplyCommand = new ApplyCommand(treeActionsManager);
            this.ApplyAndExpandContextMenuCommand = new ApplyCommand(treeActionsManager, exploreViewModel);
            this.ApplyChildrenGroupContextMenuCommand = new ApplyGroupCommand(treeActionsManager, ApplyGroupCommand.ApplyGroupSelection.Children);
            this.ApplySelectionGroupContextMenuCommand = new ApplyGroupCommand(treeActionsManager, ApplyGroupCommand.ApplyGroupSelection.Selection);
            this.FindCommand = new FindCommand(treeActionsManager);
            this.ItemDragCommand = new ItemDragCommand(treeActionsManager);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when the selection of the element tree changes.</summary>
        public event EventHandler TreeSelectionChangedEvent;

        /// <summary>Gets the element tree; the collection stays the same, its items are replaced when elements are loaded.</summary>
        public ObservableCollection<TreeItem> ElementTree { get; } = new ObservableCollection<TreeItem>();

        /// <summary>Gets the lock that the element tree is changed under, for the view to read it under.</summary>
        public object ElementTreeLock => this.treeLock;

        /// <summary>Gets the items selected in the element tree.</summary>
        public IEnumerable<TreeItem> SelectedItems => this.selectedItems;

        /// <summary>Gets a value indicating whether the apply-as-group commands are offered.</summary>
        public bool ApplyGroupsVisible { get; }

        public ICommand ApplyCommand { get; }

        public ICommand ApplyAndExpandContextMenuCommand { get; }

        public ICommand ApplyChildrenGroupContextMenuCommand { get; }

        public ICommand ApplySelectionGroupContextMenuCommand { get; }

        public ICommand FindCommand { get; }

        public ICommand ItemDragCommand { get; }

        /// <summary>
        /// Builds the element tree from the loaded elements. When the tree state is restored, the
        /// nodes that were expanded stay expanded.
        /// </summary>
        public void UpdateElements(bool restoreTreeState, ElementTreeBuildInfo treeBuildInfo)
        {
            Throw.IfNull(treeBuildInfo, nameof(treeBuildInfo));

            lock (this.treeLock)
            {
                IEnumerable<ITreeItem> expandedItems = restoreTreeState
                    ? this.ElementTree.FlattenTree(i => i.Children).Where(i => i.IsExpanded).Select(i => i.Value).OfType<ITreeItem>().ToList()
                    : Enumerable.Empty<ITreeItem>();

                var options = new ElementTreeOptions<ITreeItem>(expandedItems)
                {
                    TreeOptions = ElementTreeContentOptions.IncludeDateParts | ElementTreeContentOptions.IncludeRelativeTimeNode | ElementTreeContentOptions.ExcludeFilterOnlyElementTypes,
                    SelectionType = ElementTreeSelectionType.Selected,
                    ExpandRootNodes = !restoreTreeState
                };

                TreeResultInfo<ITreeItem> result = this.treeProvider.GetTree(treeBuildInfo, options);
                BuildTreeResult tree = new TreeHelper().BuildTree(result.Tree);

                this.ElementTree.ToList().CleanUp();
                this.ElementTree.Clear();
                foreach (TreeItem item in tree.Tree)
                {
                    this.ElementTree.Add(item);
                }

                this.selectedItems = new List<TreeItem>();
            }

            this.OnPropertyChanged(nameof(this.ElementTree));
            this.OnPropertyChanged(nameof(this.SelectedItems));
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Keeps the selection of the tree for the commands and the ribbon.
        /// </summary>
        public void OnTreeSelectionChangedEvent(object sender, SelectedItemsChangedEventArgs e)
        {
            this.selectedItems = e?.SelectedItems?.ToList() ?? new List<TreeItem>();
            this.OnPropertyChanged(nameof(this.SelectedItems));
            this.TreeSelectionChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Applies the selected elements to the selected cells.</summary>
        public Task Apply() => this.Execute(this.ApplyCommand);

        /// <summary>Applies the selected elements to the selected cells and expands them.</summary>
        public Task ApplyAndExpand() => this.Execute(this.ApplyAndExpandContextMenuCommand);

        /// <summary>Applies the children of the selected element as a report group.</summary>
        public Task ApplyImmediateDescendantsAsGroup() => this.Execute(this.ApplyChildrenGroupContextMenuCommand);

        /// <summary>Applies the selected elements as a report group.</summary>
        public Task ApplySiblingsAsGroup() => this.Execute(this.ApplySelectionGroupContextMenuCommand);

        public void CleanUp()
        {
            lock (this.treeLock)
            {
                this.ElementTree.ToList().CleanUp();
                this.ElementTree.Clear();
                this.selectedItems = new List<TreeItem>();
            }
        }

        private Task Execute(ICommand command)
        {
            TreeItem[] parameter = this.selectedItems.ToArray();
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }

            return Task.CompletedTask;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
