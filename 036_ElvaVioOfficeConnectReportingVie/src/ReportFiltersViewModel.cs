using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.Reporting.DataAdapter;
using IReportCriteriaService = ElvaVio.OfficeConnect.Reporting.Operations.IReportCriteriaService;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The filters of a report (of a worksheet on the task pane, of the workbook in the document
    /// properties): the filter elements, whether they are applied, and adding, enabling and
    /// removing filter elements through the criteria service.
    /// </summary>
    public class ReportFiltersViewModel : INotifyPropertyChanged
    {
        private readonly IReportCriteriaService filterService;
        private readonly IElementSelectionClient elementSelectionClient;
        private readonly ITreeManager<ITreeItem> treeManager;
        private ObservableCollection<TreeItem> filtersTree = new ObservableCollection<TreeItem>();
        private bool areFiltersEnabled;
        private bool showUnknownFilterElements;
        private bool isGroupActionRunning;

        public ReportFiltersViewModel(IReportCriteriaService filterService, IElementSelectionClient elementSelectionClient, ITreeManager<ITreeItem> treeManager)
        {
            this.filterService = Throw.IfNull(filterService, nameof(filterService));
            this.elementSelectionClient = Throw.IfNull(elementSelectionClient, nameof(elementSelectionClient));
            this.treeManager = Throw.IfNull(treeManager, nameof(treeManager));
            this.treeManager.TreeItemPropertyChanged += this.TreeItemPropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets the filter elements.</summary>
        public ObservableCollection<TreeItem> FiltersTree
        {
            get => this.filtersTree;
            private set
            {
                this.filtersTree = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets or sets a value indicating whether the filters are applied to the report.</summary>
        public bool AreFiltersEnabled
        {
            get => this.areFiltersEnabled;
            set
            {
                if (this.areFiltersEnabled == value)
                {
                    return;
                }

                this.areFiltersEnabled = value;
                this.filterService.SetCriteriaEnabled(value).GetAwaiter().GetResult();
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets or sets a value indicating whether filter elements unknown to the data instance are shown.</summary>
        public virtual bool ShowUnknownFilterElements
        {
            get => this.showUnknownFilterElements;
            set
            {
                this.showUnknownFilterElements = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Takes the filter options of the workbook's report document.
        /// </summary>
        public void UpdateFilterProperties(ReportDocumentDefinition reportDocumentDefinition)
        {
            Throw.IfNull(reportDocumentDefinition, nameof(reportDocumentDefinition));
            this.ShowUnknownFilterElements = reportDocumentDefinition.Options.EnableUnknownFilters;
        }

        /// <summary>
        /// Reads the filters again.
        /// </summary>
        public void Reload()
        {
            this.areFiltersEnabled = this.filterService.IsCriteriaEnabled().GetAwaiter().GetResult();
            this.OnPropertyChanged(nameof(this.AreFiltersEnabled));

            ObservableCollection<TreeItem> previous = this.FiltersTree;
            this.FiltersTree = this.treeManager.GetElementsTree(true, this.ShowUnknownFilterElements);
            previous?.CleanUp();
        }

        /// <summary>
        /// Lets the user choose the filter elements and applies the elements added and removed.
        /// </summary>
        public void ShowFilterSelection()
        {
            ReportCriteria criteria = this.filterService.GetCriteria().GetAwaiter().GetResult();
            ElementSelectionResult result = this.elementSelectionClient.ShowElementSelection(criteria);
            if (result == null || !result.Accepted)
            {
                return;
            }

            this.filterService.AddRemoveElements(result.AddedElements, result.RemovedElements).GetAwaiter().GetResult();
            this.Reload();
        }

        /// <summary>
        /// Removes a filter element.
        /// </summary>
        public void DeleteFilter(TreeItem item)
        {
            if (!(item?.Value is ReportElementIdentity identity))
            {
                return;
            }

            this.filterService.AddRemoveElements(Enumerable.Empty<ReportElementIdentity>(), new[] { identity }).GetAwaiter().GetResult();
            this.Reload();
        }

        /// <summary>
        /// A group action checks or unchecks many items; each change is applied once the action is complete.
        /// </summary>
        public void HandleGroupActionStarted()
        {
            this.isGroupActionRunning = true;
        }

        public void HandleGroupActionCompleted()
        {
            this.isGroupActionRunning = false;
            this.ApplyCheckedStates(this.FiltersTree.FlattenTree(i => i.Children));
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void TreeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.isGroupActionRunning || !string.Equals(e.PropertyName, nameof(TreeItem.IsChecked), StringComparison.Ordinal) || !(sender is TreeItem item))
            {
                return;
            }

            this.ApplyCheckedStates(new[] { item });
        }

        private void ApplyCheckedStates(System.Collections.Generic.IEnumerable<TreeItem> items)
        {
            var elements = items.Where(i => i.Value is ReportElementIdentity).ToList();
            var enabled = elements.Where(i => i.IsChecked).Select(i => (ReportElementIdentity)i.Value).ToList();
            var disabled = elements.Where(i => !i.IsChecked).Select(i => (ReportElementIdentity)i.Value).ToList();
            if (enabled.Count > 0)
            {
                this.filterService.EnableElements(enabled, true, this.ShowUnknownFilterElements).GetAwaiter().GetResult();
            }

            if (disabled.Count > 0)
            {
                this.filterService.EnableElements(disabled, false, this.ShowUnknownFilterElements).GetAwaiter().GetResult();
            }
        }
    }
}
