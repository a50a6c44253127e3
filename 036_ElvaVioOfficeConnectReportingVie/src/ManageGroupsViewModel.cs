using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Lists the report groups of the current workbook and keeps that list in step with sheet and
    /// document events. The handlers subscribed here keep this instance reachable from the document
    /// manager until Close is called.
    /// </summary>
    public class ManageGroupsViewModel : IManageGroupsViewModel, INotifyPropertyChanged
    {
        private readonly ApplicationSession applicationSession;
        private readonly DocumentManager documentManager;
        private readonly IWorkbookClient workbookClient;
        private readonly IManageReportGroupsService manageReportGroupsService;
        private readonly IManageGroupsViewModelItemCreator itemCreator;
        private IEnumerable<ManageGroupsViewModelItem> selectedItems;
        private readonly EditGroupCommand editGroupCommand;
        private readonly IDialogClient dialogClient;

        /// <summary>
        /// Raised only around RemoveItems. Only TryReloadItems checks it, so sheet events caused by
        /// the removal do not rebuild a list that RemoveItems trims itself.
        /// </summary>
        private readonly Suppression changeReportGroupsSuppression = new Suppression();

        private Document document;

        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<ManageGroupsViewModelItem> Items { get; }

        public IEnumerable<ManageGroupsViewModelItem> SelectedItems
        {
            get { return this.selectedItems; }
            set
            {
                // Compares references, so assigning a new collection always raises the change,
                // even when it holds the same items.
                if (this.selectedItems != value)
                {
                    this.selectedItems = value;
                    this.OnPropertyChanged(nameof(SelectedItems));
                }
            }
        }

        public ICommand EditGroupCommand { get { return this.editGroupCommand; } }

        public ICommand SelectRegionCommand { get; }

        public ICommand RemoveGroupCommand { get; }

        public bool HasReportGroups
        {
            get
            {
                return this.Items.Count > 0;
            }
        }

        public ManageGroupsViewModel(
            DocumentManager documentManager,
            IWorkbookClient workbookClient,
            ICommand editGroupCommand,
            IManageReportGroupsService manageReportGroupsService,
            IManageGroupsViewModelItemCreator itemCreator,
            IDialogClient dialogClient,
            ApplicationSession applicationSession)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.RemoveGroupCommand = new RemoveGroupCommand(workbookClient, this);

            this.SelectRegionCommand = new TelemetryCommand(new SelectRegionCommand(workbookClient),
                applicationSession,
                UserActionOrigin.ManageGroupsDialog,
                FeatureUse.HighlightPerformanceGroupElementsInWorkbook);

            // Only the concrete EditGroupCommand type is kept. Any other implementation leaves the
            // field null, so EditGroupCommand returns null and no edit or remove events are
            // handled.
            if (editGroupCommand is EditGroupCommand command)
            {
                this.editGroupCommand = command;
                
                this.editGroupCommand.GroupRemoved += this.EditGroupCommand_GroupRemoved;
                this.editGroupCommand.GroupEdited += this.EditGroupCommand_GroupEdited;
            }
                
            this.manageReportGroupsService = manageReportGroupsService ?? throw new ArgumentNullException(nameof(manageReportGroupsService));
            this.itemCreator = itemCreator ?? throw new ArgumentNullException(nameof(itemCreator));
            this.Items = new ObservableCollection<ManageGroupsViewModelItem>();

            this.documentManager.SheetChanged += this.OnSheetChanged;
            this.documentManager.DocumentChanged += this.OnDocumentChanged;
        }

        /// <summary>
        /// Gets the report document model.
        /// </summary>
        private Document Document
        {
            get
            {
                // A null result is not cached, so every access retries the lookup until a document
                // is found.
                if (this.document == null)
                {
                    this.document = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
                }

                return this.document;
            }
        }

        /// <summary>
        /// Loads items based on report group definitions in the document.
        /// </summary>
        public void LoadItems()
        {
            if (this.Document != null)
            {
                this.LoadItemsInternal(this.workbookClient.WorksheetClients);
            }
        }

        /// <summary>
        /// Returns usable instances from the list items.
        /// </summary>
        /// <remarks>
        /// This is intended to be called after LoadItems has been completed.  It does not make any use of report groups
        /// after being invoked, though it does keep track of worksheet protection flags for each relevant sheet.
        /// </remarks>
        /// <param name="items">The list items on which to evaluate usability.</param>
        /// <returns>The set of usable items.</returns>
        public IEnumerable<ManageGroupsViewModelItem> GetRemovableItems(IEnumerable<ManageGroupsViewModelItem> items)
        {
            // The cache lives for one call. Because Where is lazy, sheet protection is read during
            // enumeration, not here, and a second enumeration reuses the flags from the first.
            var protectedSheetsDictionary = new Dictionary<Guid, bool>();
            return items.Where(x => this.IsRemovableItem(x, protectedSheetsDictionary));
        }

        /// <summary>
        /// Closes the view model and unsubscribes all event handlers.
        /// </summary>
        public void Close()
        {
            if (this.editGroupCommand != null)
            {
                this.editGroupCommand.GroupRemoved -= this.EditGroupCommand_GroupRemoved;
                this.editGroupCommand.GroupEdited -= this.EditGroupCommand_GroupEdited;
            }

            this.documentManager.SheetChanged -= this.OnSheetChanged;
            this.documentManager.DocumentChanged -= this.OnDocumentChanged;
        }

        /// <summary>
        /// Loads display items from the provided list of worksheets based on report group definitions in the document.
        /// </summary>
        /// <param name="worksheetClients">The workbook clients from which to load display items.</param>
        private void LoadItemsInternal(IEnumerable<IWorksheetClient> worksheetClients)
        {
            // Selected group ids are taken before Items is cleared, because reloading creates new
            // item instances. Selection is restored by group id, not by reference. OfType also
            // drops null entries.
            var selectedGroupIds = new HashSet<Guid>(this.SelectedItems?.OfType<ManageGroupsViewModelItem>().Select(i => i.ReportGroupInfo.Group.Id) ?? Array.Empty<Guid>());
            var itemsToSelect = new List<ManageGroupsViewModelItem>();
            this.Items.Clear();
            // Sorted by sheet position, then by the group's first location within that sheet.
            foreach (var i in this.CreateItems(this.Document, worksheetClients).OrderBy(i => i.SheetIndex).ThenBy(i => i.FirstLocation))
            {
                this.Items.Add(i);
                if (selectedGroupIds.Contains(i.ReportGroupInfo.Group.Id))
                {
                    itemsToSelect.Add(i);
                }
            }
            // Always a new list, even an empty one, so bindings are told the selection changed
            // after every load.
            this.SelectedItems = itemsToSelect;
        }

        /// <summary>
        /// Creates group list items from the provided document model, selecting items from the provided list of worksheets.
        /// </summary>
        /// <param name="document">The document from which to select report groups.</param>
        /// <param name="worksheetClients">The worksheets from which to select groups.</param>
        /// <returns>An enumeration of ManageGroupsViewModelItems.</returns>
        private IEnumerable<ManageGroupsViewModelItem> CreateItems(Document document, IEnumerable<IWorksheetClient> worksheetClients)
        {
            // Keeps only worksheets that the document model knows. ToDictionary throws if two
            // worksheet clients report the same sheet id.
            var worksheetInfo = worksheetClients
                .Where(c => document.GetSheet(c.GetSheetId()) != null)
                .ToDictionary(c => c.GetSheetId(), v => (v.SheetName, v.Index));
            var reportGroupInfos = ReportGroupInfo.GetReportGroupInfos(document);
            foreach (var reportGroupInfo in reportGroupInfos)
            {
                // Groups whose sheet has no matching worksheet are skipped, and so are groups for
                // which the creator returns null.
                if (worksheetInfo.TryGetValue(reportGroupInfo.Sheet.Id, out var worksheet))
                {
                    var item = this.itemCreator.Create(reportGroupInfo, worksheet.SheetName, worksheet.Index);
                    if (item != null)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the provided list item can be removed.
        /// </summary>
        /// <remarks>
        /// keeps track of sheet protection values provided in the dictionary across multiple calls.
        /// </remarks>
        /// <param name="item">The list item to check for usability.</param>
        /// <param name="protectedSheets">The dictionary of sheet protection flags.</param>
        /// <returns>Returns true if the list item is usable, otherwise false.</returns>
        private bool IsRemovableItem(ManageGroupsViewModelItem item, Dictionary<Guid, bool> protectedSheets)
        {
            if (!item.ReportGroupInfo.HasReportGroup)
            {
                return false;
            }
            // Workbook structure protection blocks removal on every sheet, whatever the sheet's
            // own flag says.
            if (this.workbookClient.IsStructureProtected)
            {
                return false;
            }
            // Each sheet's IsProtected is read at most once per cache. With 5 items on 2 sheets,
            // the worksheet client is queried twice.
            if (protectedSheets.TryGetValue(item.ReportGroupInfo.Sheet.Id, out bool isProtected))
            {
                return !isProtected;
            }
            var worksheetClient = this.workbookClient.GetWorksheetClient(item.ReportGroupInfo.Sheet.Id);
            bool isSheetProtected = worksheetClient.IsProtected;
            protectedSheets[item.ReportGroupInfo.Sheet.Id] = isSheetProtected;
            return !isSheetProtected;
        }

        /// <summary>
        /// Removes the specified group list items from the document.
        /// </summary>
        /// <param name="items">The list items for which to remove groups.</param>
        public void RemoveItems(IEnumerable<ManageGroupsViewModelItem> items)
        {
            // Suppress comes before the service call so change events raised during removal do not
            // reload. Resume sits in finally so a throwing removal does not leave reloads switched
            // off.
            this.changeReportGroupsSuppression.Suppress();
            try
            {
                var removed = this.manageReportGroupsService.RemoveGroups(this.Document,
                    items.Select(x => x.ReportGroupInfo),
                    this.dialogClient);

                // When RemoveGroups returns false, the list is left as it was.
                if (removed)
                {
                    // Item types do not override equality, so matching is by reference. The passed
                    // items must be instances taken from Items.
                    var remove = new HashSet<ManageGroupsViewModelItem>(items);
                    // Walks backwards so that RemoveAt does not shift the indexes still to be
                    // visited. Telemetry is sent once per removed item, so removing 3 groups sends
                    // 3 events.
                    for (int i = this.Items.Count - 1; i >= 0; --i)
                    {
                        if (remove.Contains(this.Items.ElementAt(i)))
                        {
                            this.Items.RemoveAt(i);
                            this.applicationSession.TrackFeatureTelemetry(UserActionOrigin.ManageGroupsDialog, FeatureUse.RemovePerformanceGroup);
                        }

                    }
                }
            }
            finally
            {
                this.changeReportGroupsSuppression.Resume();
            }
        }

        /// <summary>
        /// Removes the report group from the list when it is removed using the edit dialog.
        /// </summary>
        /// <param name="sender">The edit command sender.</param>
        /// <param name="e">The edited report group event args.</param>
        private void EditGroupCommand_GroupRemoved(object sender, ReportGroupEditedEventArgs e)
        {
            this.applicationSession.TrackFeatureTelemetry(UserActionOrigin.ManageGroupsDialog, FeatureUse.RemovePerformanceGroup);
            // Remove is a no-op when the item is not in the list, but the telemetry above is still
            // recorded.
            this.Items.Remove(e.ViewModelItem);
        }

        /// <summary>
        /// Tracks the telemetry when the edit dialog is used.
        /// </summary>
        /// <param name="sender">The edit command sender.</param>
        /// <param name="e">The edited report group event args.</param>
        private void EditGroupCommand_GroupEdited(object sender, ReportGroupEditedEventArgs e)
        {
            this.applicationSession.TrackFeatureTelemetry(UserActionOrigin.ManageGroupsDialog, FeatureUse.EditPerformanceGroup);
        }

        /// <summary>
        /// Responds to report group changes from within the document.
        /// </summary>
        /// <param name="sender">The sender document manager.</param>
        /// <param name="e">The report group change event args.</param>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Ignores events from other open workbooks.
            if (e == null || !this.IsCurrentDocument(e.Document))
            {
                return;
            }

            if (e is ReportGroupsChangedEventArgs reportGroupsChangedEventArgs)
            {
                // Added and Removed force a full reload that ignores suppression and the id
                // comparison. Other group change types leave the list unchanged.
                if (reportGroupsChangedEventArgs.ReportGroupChangeType == ReportGroupChangeType.Added ||
                    reportGroupsChangedEventArgs.ReportGroupChangeType == ReportGroupChangeType.Removed)
                {
                    this.LoadItems();
                    return;
                }
            }
            else
            {
                // Checks if the sheet deletion invalidates the sheets defnition.
                if (e.ChangeType == DocumentChangeType.SheetDeleted && (e.Sheets?.Any(s => s.GetDefinition<ReportSheetDefinition>()?.HasGroups ?? false) ?? false))
                {
                    this.TryReloadItems();
                }
                else if (e.ChangeType == DocumentChangeType.SheetMoveFinished || e.ChangeType == DocumentChangeType.SheetRenamed)
                {
                    // TryReloadItems compares only group ids, so a move or rename that keeps the
                    // same groups does not rebuild Items.
                    this.TryReloadItems();
                    return;
                }
                else if (e.ChangeType == DocumentChangeType.CreateInitialSheetLayout)
                {
                    // The first layout of the sheets loads unconditionally, with no id comparison.
                    this.LoadItems();
                }
            }

        }

        /// <summary>
        /// Responds to sheet changes from within the document.
        /// </summary>
        /// <param name="sender">The sender document manager.</param>
        /// <param name="args">The report group change event args.</param>
        private void OnSheetChanged(object sender, SheetChangedEventArgs args)
        {
            if (args != null && this.IsCurrentDocument(args.Document))
            {
                this.TryReloadItems();
            }
        }

        /// <summary>
        /// Returns whether the provided document is the view model's current document.
        /// </summary>
        /// <param name="document">The document to check against the view model's document.</param>
        /// <returns>True if the provided document is the view model's current document, otherwise false.</returns>
        private bool IsCurrentDocument(Document document)
        {
            // Matches by Id, not by reference. Reading Document here may trigger the lazy lookup.
            return document != null && this.Document != null && document.Id == this.Document.Id;
        }

        /// <summary>
        /// Informs the view model to try to re-load the items from the document model
        /// if the group list has changed.
        /// </summary>
        private void TryReloadItems()
        {
            // Skipped while RemoveItems is running.
            if (this.changeReportGroupsSuppression.IsSuppressed)
            {
                return;
            }
            if (this.Document != null)
            {
                var worksheetClients = this.workbookClient.WorksheetClients;
                // Groups on sheets without a worksheet client are left out, the same way
                // CreateItems drops them, so the two sets can be compared.
                var validSheets = new HashSet<Guid>(worksheetClients.Select(c => c.GetSheetId()));
                var changes = new HashSet<Guid>(ReportGroupInfo.GetReportGroupInfos(this.Document)
                    .Where(i => validSheets.Contains(i.Sheet.Id))
                    .Select(i => i.Group.Id));
                var existing = new HashSet<Guid>(Items.Select(i => i.ReportGroupInfo.Group.Id));
                // For example, existing {A, B} and current {A, B} means no reload, while existing
                // {A} and current {A, B} means a reload.
                if (!existing.SetEquals(changes))
                {
                    this.LoadItemsInternal(worksheetClients);
                }
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // A null or empty name raises nothing, so this class never signals an all-properties
            // change.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
