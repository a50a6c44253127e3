/*
 * Keeps the document's links as LinkedDataItem rows in an observable collection and shows them
 * through a filtered collection view, which the search text drives. The commands made in the
 * constructor get this instance. Refresh, break, change-source, open, highlight and formatting
 * requests go to the ILinkManagerModel, and the links it returns are merged into the rows or
 * reloaded. After each change to the rows, DetermineOperationsForLinks works out
 * IsOperationEnabled again from the selection and the model's checkout checks. Property setters go
 * through SetField, which raises PropertyChanged only when a value really changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.DataModel;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    /// <summary>
    /// View model of the link manager: the links of the document in a grid the user can search and
    /// select from, and the operations on the selected links.
    /// </summary>
    public class ManageLinksViewModel : IManageLinksViewModel, INotifyPropertyChanged
    {
        private readonly ILinkManagerModel linkManagerModel;
        private readonly CrossfireLinkingPath path;
        private readonly ICursorProvider cursorProvider;
        private readonly ObservableCollection<LinkedDataItem> linkedDataItems = new ObservableCollection<LinkedDataItem>();

        private string statusMessage;
        /// <summary>
        /// Black until ShowStatus sets a colour from the model after a refresh.
        /// </summary>
        private Brush statusMessageColor = Brushes.Black;
        private string searchText = string.Empty;
        private bool areAllSelected;
        private bool areAllSelectedByUser;
        private bool isOperationEnabled;
        private ICollectionView linkedDataItemsSourceView;

        public ManageLinksViewModel(ILinkManagerModel linkManagerModel, CrossfireLinkingPath path, IDialogClient dialogClient, ICursorProvider cursorProvider)
        {
            this.linkManagerModel = linkManagerModel ?? throw new ArgumentNullException(nameof(linkManagerModel));
            // Not null-checked; it only decides whether rows added by AddLinkedFolioDisplayInfos
            // start selected.
            this.path = path;
            this.cursorProvider = cursorProvider ?? throw new ArgumentNullException(nameof(cursorProvider));

            // dialogClient is not kept here; only the refresh, change-source and break commands
            // receive it.
            this.RefreshCommand = new RefreshCommand(this, dialogClient);
            this.ChangeSourceCommand = new ChangeSourceCommand(this, dialogClient);
            this.BreakLinkCommand = new BreakLinkCommand(this, dialogClient);
            this.ClearSearchCommand = new ClearSearchCommand(this);
            this.HyperLinkClickCommand = new HyperLinkClickCommand(this);
            this.FormattingOptionChangeCommand = new FormattingOptionChangeCommand(this);
            this.SelectedItemCommand = new SelectedItemCommand(this);
            this.SelectAllCommand = new SelectAllCommand(this);

            // The filter only hides rows in the view. SelectedItems reads linkedDataItems
            // directly, so a selected row hidden by the search still takes part in refresh, break
            // and change-source.
            this.linkedDataItemsSourceView = CollectionViewSource.GetDefaultView(this.linkedDataItems);
            this.linkedDataItemsSourceView.Filter = this.MatchesSearchText;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand RefreshCommand { get; }

        public ICommand ChangeSourceCommand { get; }

        public ICommand BreakLinkCommand { get; }

        public ICommand ClearSearchCommand { get; }

        public ICommand HyperLinkClickCommand { get; }

        public ICommand FormattingOptionChangeCommand { get; }

        public ICommand SelectedItemCommand { get; }

        public ICommand SelectAllCommand { get; }

        /// <summary>
        /// The ids of the linked workbooks (link folios) of the selected links.
        /// </summary>
        public IEnumerable<string> SelectedLinkedFolioIds => this.SelectedItems.Select(i => i.LinkedFolioDisplayInfo.LinkFolioId.ToString()).Distinct().ToList();

        public string StatusMessage
        {
            get { return this.statusMessage; }
            set { this.SetField(ref this.statusMessage, value, nameof(this.StatusMessage)); }
        }

        public Brush StatusMessageColor
        {
            get { return this.statusMessageColor; }
            set { this.SetField(ref this.statusMessageColor, value, nameof(this.StatusMessageColor)); }
        }

        /// <summary>
        /// Shows only the links whose source file or update date contains the text.
        /// </summary>
        public string SearchText
        {
            get
            {
                return this.searchText;
            }

            set
            {
                // Null is stored as empty, which shows every row. The view is refreshed only when
                // the text actually changed.
                if (this.SetField(ref this.searchText, value ?? string.Empty, nameof(this.SearchText)))
                {
                    this.linkedDataItemsSourceView.Refresh();
                }
            }
        }

        public bool AreAllSelected
        {
            get { return this.areAllSelected; }
            set { this.SetField(ref this.areAllSelected, value, nameof(this.AreAllSelected)); }
        }

        public bool AreAllSelectedByUser
        {
            get { return this.areAllSelectedByUser; }
            set { this.SetField(ref this.areAllSelectedByUser, value, nameof(this.AreAllSelectedByUser)); }
        }

        /// <summary>
        /// True when links are selected and the user may change them.
        /// </summary>
        public bool IsOperationEnabled
        {
            get { return this.isOperationEnabled; }
            // Only DetermineOperationsForLinks sets this.
            private set { this.SetField(ref this.isOperationEnabled, value, nameof(this.IsOperationEnabled)); }
        }

        public ICollectionView LinkedDataItemsSourceView
        {
            get { return this.linkedDataItemsSourceView; }
            set { this.SetField(ref this.linkedDataItemsSourceView, value, nameof(this.LinkedDataItemsSourceView)); }
        }

        /// <summary>
        /// A lazy query that runs again on each enumeration, so callers call ToList before they
        /// change the collection.
        /// </summary>
        private IEnumerable<LinkedDataItem> SelectedItems => this.linkedDataItems.Where(i => i.IsSelected);

        /// <summary>
        /// Adds links to the grid. Opened for the selection (by right click), the links are selected.
        /// </summary>
        public void AddLinkedFolioDisplayInfos(IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfos)
        {
            // Null input adds nothing, but the operations are still worked out again.
            foreach (LinkedFolioDisplayInfo info in linkedFolioDisplayInfos ?? Enumerable.Empty<LinkedFolioDisplayInfo>())
            {
                // Rows start selected only when the manager was opened by right click; otherwise
                // none are.
                this.linkedDataItems.Add(new LinkedDataItem(info) { IsSelected = this.path == CrossfireLinkingPath.RightMouseClick });
            }

            this.DetermineOperationsForLinks(calledFromSelectedItemCommand: false);
        }

        public void RefreshLinkedData()
        {
            // Taken before the model call, because ReplaceLinks changes the collection.
            List<LinkedDataItem> selected = this.SelectedItems.ToList();
            using (this.cursorProvider.GetWaitCursor())
            {
                // Source ids are made distinct and block ids are not. The bool result is not
                // checked, so results is used whatever it returns; ReplaceLinks and ShowStatus
                // treat null as empty.
                this.linkManagerModel.TryUpdateSelectedLinks(
                    selected.Select(i => i.LinkedFolioDisplayInfo.SourceId.ToString()).Distinct().ToList(),
                    selected.Select(i => i.LinkedFolioDisplayInfo.BlockId.ToString()).ToList(),
                    out IEnumerable<LinkedFolioDisplayInfo> results);
                this.ReplaceLinks(results);
                this.ShowStatus(results);
            }
        }

        public void ChangeSourceForLinkedData()
        {
            List<string> blockIds = this.SelectedItems.Select(i => i.LinkedFolioDisplayInfo.BlockId.ToString()).ToList();
            // Null means no workbook was chosen, and the rows stay as they were.
            IEnumerable<LinkedFolioDisplayInfo> results = this.linkManagerModel.ChangeSource(blockIds);
            if (results != null)
            {
                this.ReplaceLinks(results);
            }
        }

        public void BreakLinkedData()
        {
            List<string> blockIds = this.SelectedItems.Select(i => i.LinkedFolioDisplayInfo.BlockId.ToString()).ToList();
            using (this.cursorProvider.GetWaitCursor())
            {
                // ToList reads the model's result before Clear empties the rows. Rebuilding
                // through AddLinkedFolioDisplayInfos resets the selection: every remaining row is
                // selected on the right-click path, and none is otherwise.
                IEnumerable<LinkedFolioDisplayInfo> remaining = this.linkManagerModel.BreakExcelLink(blockIds).ToList();
                this.linkedDataItems.Clear();
                this.AddLinkedFolioDisplayInfos(remaining);
            }
        }

        public void OpenSourceFile(LinkedDataItem linkedDataItem)
        {
            if (linkedDataItem != null)
            {
                LinkedFolioDisplayInfo info = linkedDataItem.LinkedFolioDisplayInfo;
                // The path is the relative location joined with the object name, with missing
                // parts taken as empty. For example, "Reports" and "a.xlsx" give "Reports\a.xlsx".
                this.linkManagerModel.OpenSource(info.BlockId, Path.Combine(info.ObjectRelativeLocation ?? string.Empty, info.ObjectName ?? string.Empty));
            }
        }

        public void HighlightDestination(LinkedDataItem linkedDataItem)
        {
            if (linkedDataItem != null)
            {
                // The model compares this location string with the table location to choose
                // between the table and the paragraph.
                this.linkManagerModel.HighlightDestination(linkedDataItem.LinkedFolioDisplayInfo.BlockId, linkedDataItem.LinkedFolioDisplayInfo.Location);
            }
        }

        public void ChangeFormatForLink(LinkedDataItem linkedDataItem, string newFormat)
        {
            if (linkedDataItem != null)
            {
                LinkedFolioDisplayInfo info = linkedDataItem.LinkedFolioDisplayInfo;
                this.linkManagerModel.ChangeFormatting(info.BlockId, info.LinkFolioId, info.SourceId, newFormat);
                // The row's info is updated after the model call, so it holds the option just
                // applied.
                info.FormattingOption = newFormat;
            }
        }

        /// <summary>
        /// Enables the operations: at once when an item was just selected, otherwise when links are
        /// selected that the user may change.
        /// </summary>
        public void DetermineOperationsForLinks(bool calledFromSelectedItemCommand)
        {
            // After a checkbox click, operations are enabled without the checkout checks, even
            // when that click cleared the last selection.
            if (calledFromSelectedItemCommand)
            {
                // The Count check keeps an empty grid from counting as all selected, since All is
                // true on no items.
                this.AreAllSelected = this.linkedDataItems.Count > 0 && this.linkedDataItems.All(i => i.IsSelected);
                this.IsOperationEnabled = true;
                return;
            }

            List<LinkedDataItem> selected = this.SelectedItems.ToList();
            // The document check runs first and, when true, skips the per-section checks. For
            // example, with two links selected and the document not checked out, the result is
            // true only if both blocks' sections are checked out by the user.
            this.IsOperationEnabled = selected.Count > 0 &&
                (this.linkManagerModel.DetermineDocumentCheckedOut() || selected.All(i => this.linkManagerModel.DetermineSectionCheckedOut(i.LinkedFolioDisplayInfo.BlockId)));
        }

        /// <summary>
        /// True when every link of the workbooks of the selected links is selected.
        /// </summary>
        public bool AreAllLinksSelectedFromSameSource()
        {
            // With nothing selected the set is empty, no row matches, and All returns true.
            var linkFolioIds = new HashSet<string>(this.SelectedLinkedFolioIds);
            return this.linkedDataItems.Where(i => linkFolioIds.Contains(i.LinkedFolioDisplayInfo.LinkFolioId.ToString())).All(i => i.IsSelected);
        }

        /// <summary>
        /// Selects every link of the workbooks of the selected links.
        /// </summary>
        public void SelectAllLinksFromSameSource()
        {
            var linkFolioIds = new HashSet<string>(this.SelectedLinkedFolioIds);
            foreach (LinkedDataItem item in this.linkedDataItems.Where(i => linkFolioIds.Contains(i.LinkedFolioDisplayInfo.LinkFolioId.ToString())))
            {
                item.IsSelected = true;
            }

            this.DetermineOperationsForLinks(calledFromSelectedItemCommand: false);
        }

        private void ReplaceLinks(IEnumerable<LinkedFolioDisplayInfo> results)
        {
            foreach (LinkedFolioDisplayInfo result in results ?? Enumerable.Empty<LinkedFolioDisplayInfo>())
            {
                // Rows are matched by BlockId. Rows whose blocks are not in the results stay as
                // they were.
                LinkedDataItem existing = this.linkedDataItems.FirstOrDefault(i => i.LinkedFolioDisplayInfo.BlockId == result.BlockId);
                // The new row keeps the old row's selection; a block not yet shown is added
                // unselected.
                var item = new LinkedDataItem(result) { IsSelected = existing?.IsSelected ?? false };
                if (existing != null)
                {
                    // Setting by index replaces the row in place, so it keeps its position in the
                    // grid.
                    this.linkedDataItems[this.linkedDataItems.IndexOf(existing)] = item;
                }
                else
                {
                    this.linkedDataItems.Add(item);
                }
            }

            this.DetermineOperationsForLinks(calledFromSelectedItemCommand: false);
        }

        private void ShowStatus(IEnumerable<LinkedFolioDisplayInfo> results)
        {
            // Made into one list so both model calls see the same items.
            List<LinkedFolioDisplayInfo> list = results?.ToList() ?? new List<LinkedFolioDisplayInfo>();
            this.StatusMessage = this.linkManagerModel.GetStatusMessage(list);
            System.Drawing.Color color = this.linkManagerModel.GetStatusMessageColor(list);
            // Converts the System.Drawing colour to a WPF colour one channel at a time, alpha
            // included.
            this.StatusMessageColor = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        private bool MatchesSearchText(object item)
        {
            if (string.IsNullOrEmpty(this.searchText))
            {
                return true;
            }

            LinkedFolioDisplayInfo info = (item as LinkedDataItem)?.LinkedFolioDisplayInfo;
            // A case-insensitive substring match on the object name or on the update date
            // formatted in the current culture. For example, "xls" matches "Budget.XLSX".
            return info != null &&
                ((info.ObjectName ?? string.Empty).IndexOf(this.searchText, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                 info.DateLastUpdated.ToString(CultureInfo.CurrentCulture).IndexOf(this.searchText, StringComparison.CurrentCultureIgnoreCase) >= 0);
        }

        private bool SetField<T>(ref T field, T value, string propertyName)
        {
            // Returning false here lets callers such as SearchText skip work when nothing changed.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
