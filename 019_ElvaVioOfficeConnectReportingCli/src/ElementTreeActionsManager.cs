/*
 * Handles element-tree actions for a spreadsheet reporting workbook: applying tree items to
 * selected locations, drag and drop, applying items as groups, and finding items. Selected items
 * become an ordered list of entity identities, which is passed with the selected locations to an
 * ApplyReportCriteriaOperation or an ApplyReportGroupService. Both are built fresh on every call
 * from data access objects fetched through dataAccessClient. Drag and drop keeps state between
 * calls, so OnBeginDragDrop must run before OnDragDrop. Set-values mode blocks finding at workbook
 * level and blocks the apply checks at sheet level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    public class ElementTreeActionsManager : ITreeActionsManager
    {
        private readonly DocumentManager documentManager;
        private readonly ILocationProvider locationProvider;
        private readonly IFindReplaceClient findReplaceClient;
        private readonly ISetValuesInfoProvider setValuesInfoProvider;
        private readonly IDataAccessClient dataAccessClient;
        private readonly ISelectionManager selectionManager;
        /// <summary>
        /// The drag state in these three fields is written by OnBeginDragDrop and read by
        /// OnDragDrop, and nothing clears it afterwards, so a later drop without a new begin reuses
        /// it.
        /// </summary>
        private IEnumerable<ILocationInfo> sourceLocations;
        private IEnumerable<EntityIdentity> sourceIdentities;
        private string sourceWorkbook;
        private readonly ISpreadsheetApplicationClient applicationClient;

        /// <summary>
        /// This checks set-values mode for the whole workbook identity, unlike the per-sheet check
        /// used by CanApply and the group checks.
        /// </summary>
        public bool CanFind => applicationClient.GetActiveWorkbookClient() is { } activeWorkbook && activeWorkbook.IsReportingWorkbook && !setValuesInfoProvider.IsSetValuesEnabled(activeWorkbook.Identity);

        public ElementTreeActionsManager(
            IDataAccessClient dataAccessClient,
            ISpreadsheetApplicationClient client,
            DocumentManager documentManager,
            ILocationProvider locationProvider,
            IFindReplaceClient findReplaceClient,
            ISetValuesInfoProvider setValuesInfoProvider)
        {
            this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
            applicationClient = Throw.IfNull(client, nameof(client));
            this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
            this.locationProvider = Throw.IfNull(locationProvider, nameof(locationProvider));
            this.findReplaceClient = Throw.IfNull(findReplaceClient, nameof(findReplaceClient));
            this.setValuesInfoProvider = Throw.IfNull(setValuesInfoProvider, nameof(setValuesInfoProvider));
            // One selection manager lives as long as this manager and holds the selection stored
            // at drag start until the drop restores it.
            selectionManager = applicationClient.CreateLocationStateManager();
        }

        public async Task<bool> Apply(IEnumerable<ITreeItem> items)
        {
            // A null or empty argument throws here, while CanApply returns false for the same
            // input.
            if (items.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty");
            }

            var entities = GetEntitiesToApply(items);

            // The outer await builds the operation, and the inner await runs it against the
            // current selection.
            var result = await (await CreateApplyReportCriteriaOperation()).ApplyAsync(locationProvider.GetSelectedLocations(), entities);
            
            // The ribbon is invalidated so that control states are re-evaluated after the sheet
            // has changed.
            applicationClient.RibbonClient.InvalidateAllControls();
            
            return result;
        }

        public void OnBeginDragDrop(IEnumerable<ITreeItem> items)
        {
            sourceIdentities = GetEntitiesToApply(items);
            // ToList takes a snapshot of the selection at drag start, so later selection changes
            // during the drag do not alter it.
            sourceLocations = locationProvider.GetSelectedLocations().ToList();
            sourceWorkbook = applicationClient.GetActiveWorkbookClient().FullName;
            selectionManager.StoreLocationSelection();
            applicationClient.StartDragDrop();
        }

        public async Task<bool> OnDragDrop()
        {
            // Dragging is stopped before any checks, so it ends even when nothing is applied.
            applicationClient.StopDragDrop();
            var currentWorkbook = applicationClient.GetActiveWorkbookClient().FullName;
            // This replaces the stored locations with either the original source locations or the
            // single cell at the drop point.
            sourceLocations = GetDropTarget();
            var result = false;

            // A drop into a different workbook, or one with no stored state, returns false without
            // applying and leaves the stored selection in place.
            if (sourceLocations != null && sourceIdentities != null && currentWorkbook == sourceWorkbook)
            {
                result = await (await CreateApplyReportCriteriaOperation()).ApplyAsync(sourceLocations, sourceIdentities);
                
                // The selection stored at drag start is restored first and then cleared, so the
                // next drag starts with nothing stored.
                selectionManager.RestoreLocationSelection();
                selectionManager.ClearSelection();
                applicationClient.RibbonClient.InvalidateAllControls();
            }

            return result;
        }

        public void CancelDragDrop()
        {
            applicationClient.StopDragDrop();
            selectionManager.ClearSelection();
        }

        public async Task<bool> CanApply(IEnumerable<ITreeItem> items)
        {
            // If every item is null, the result is false, because GetEntitiesToApply would skip
            // them all and produce an empty list.
            if (items.IsNullOrEmpty() || items.All(item => item == null))
            {
                return false;
            }

            var workbookClient = applicationClient.GetActiveWorkbookClient();

            if (workbookClient == null)
            {
                return false;
            }

            // Set-values mode on the active sheet blocks applying, even when other sheets allow
            // it.
            if (IsSetValuesEnabledOnActiveSheet(workbookClient))
            {
                return false;
            }

            var identities = GetEntitiesToApply(items);

            return await (await CreateApplyReportCriteriaOperation()).IsApplyAllowedAsync(locationProvider.GetSelectedLocations(), identities);
        }

        public void Find(IEnumerable<ITreeItem> itemsToFind)
        {
            if (itemsToFind.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(itemsToFind));
            }

            // Cast throws for items that are not IdentityTreeItem, and `as` yields null for values
            // that are not ReportElementIdentity.
            findReplaceClient.ShowDialog(applicationClient.GetActiveWorkbookClient().Identity, FindReplaceViewMode.Find, itemsToFind.Cast<IdentityTreeItem>().Select(i => i.Value as ReportElementIdentity));
        }

        /// <summary>
        /// Decides where a drop applies. With no drop cell, or when the drop cell matches any
        /// source location, the source locations are kept. Otherwise the drop cell's own selection
        /// is used. A source address with Row 0 or Column 0 matches a drop cell in the same column
        /// or row. For example, source (Row 0, Column 3) matches a drop at (Row 7, Column 3).
        /// </summary>
        private IEnumerable<ILocationInfo> GetDropTarget()
        {
            var foundTheMatch = false;
            
            // A null result from the provider leaves dropCell null, which counts as a match.
            var dropCell = locationProvider.GetSelectedLocations(1)?.First();

            if (dropCell == null)
            {
                foundTheMatch = true;
            }
            else
            {
                var dropCellAddress = dropCell.GetCellAddress();
                foreach (var location in sourceLocations)
                {
                    var locationAddress = location.GetCellAddress();
                    if (locationAddress != CellAddress.Empty)
                    {
                        if (locationAddress.Row == 0 || locationAddress.Column == 0)
                        {
                            if (dropCellAddress.Column == locationAddress.Column || dropCellAddress.Row == locationAddress.Row)
                            {
                                foundTheMatch = true;
                                break;
                            }
                        }
                    }

                    // The exact row-and-column comparison runs for every source location,
                    // including those handled by the zero row or column rule above.
                    if (dropCellAddress.Row == locationAddress.Row && dropCellAddress.Column == locationAddress.Column)
                    {
                        foundTheMatch = true;
                        break;
                    }
                }
            }

            // The selection is read again here, rather than reusing dropCell, when no match was
            // found.
            return foundTheMatch ? sourceLocations : locationProvider.GetSelectedLocations(1);
        }

        public async Task<bool> CanApplySiblingsAsGroup(IEnumerable<ITreeItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            return await CanApplyGroupInternal(items, ReportGroupApplyType.SiblingsAsGroup);
        }

        public async Task ApplySiblingsAsGroup(IEnumerable<ITreeItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            await ApplyGroupInternal(items, ReportGroupApplyType.SiblingsAsGroup);
        }

        /// <summary>
        /// The apply type passed here is ImmediateDescendantsInSeparateGroups, the same type used
        /// by CanApplyImmediateDescendantsAsGroup.
        /// </summary>
        public async Task ApplyImmediateDescendantsAsGroup(IEnumerable<ITreeItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            await ApplyGroupInternal(items, ReportGroupApplyType.ImmediateDescendantsInSeparateGroups);
        }

        public async Task<bool> CanApplyImmediateDescendantsAsGroup(IEnumerable<ITreeItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            return await CanApplyGroupInternal(items, ReportGroupApplyType.ImmediateDescendantsInSeparateGroups);
        }

        private async Task<bool> CanApplyGroupInternal(IEnumerable<ITreeItem> items, ReportGroupApplyType reportGroupApplyType)
        {
            var workbookClient = applicationClient.GetActiveWorkbookClient();

            if (workbookClient == null)
            {
                return false;
            }

            if (IsSetValuesEnabledOnActiveSheet(workbookClient))
            {
                return false;
            }

            // OfType drops nulls and other item types, and groups are not expanded recursively
            // here, unlike GetEntitiesToApply. Cast throws if a Value is not an EntityIdentity.
            var entityIdentities = items.OfType<IdentityTreeItem>().Select(i => i.Value).Cast<EntityIdentity>();
            var reportGroupService = await CreateApplyReportGroupService();
            var locations = locationProvider.GetSelectedLocations();
            var input = new ReportGroupApplyInput(reportGroupApplyType, string.Empty, locations, entityIdentities);

            // The service check is synchronous; only building the service needs awaiting.
            return reportGroupService.CanApply(locations, input);
        }

        /// <summary>
        /// Unlike CanApplyGroupInternal, this method does not check the active workbook or
        /// set-values mode, so callers are expected to have called the matching CanApply method
        /// first.
        /// </summary>
        private async Task ApplyGroupInternal(IEnumerable<ITreeItem> items, ReportGroupApplyType reportGroupApplyType)
        {
            var entityIdentities = items.OfType<IdentityTreeItem>().Select(i => i.Value).Cast<EntityIdentity>();
            var reportGroupService = await CreateApplyReportGroupService();
            var locations = locationProvider.GetSelectedLocations();
            var input = new ReportGroupApplyInput(reportGroupApplyType, string.Empty, locations, entityIdentities);

            reportGroupService.Apply(locations, input);
        }

        /// <summary>
        /// Every call fetches new data access objects and wraps the active workbook's dialog client
        /// in a new ApplyUserClient, so nothing is cached between operations.
        /// </summary>
        private async Task<ApplyReportCriteriaOperation> CreateApplyReportCriteriaOperation()
        {
            var dataAccess = await GetDataAccess();

            return new ApplyReportCriteriaOperation(applicationClient, documentManager, new ApplyUserClient(GetDialogClient()), dataAccess.ElementAccess, dataAccess.CalendarAccess, dataAccess.CalendarInfoProvider, dataAccess.DataInstance, dataAccess.ReportSettings, applicationClient.ApplicationSettings, applicationClient.SettingsProvider);
        }

        private async Task<ApplyReportGroupService> CreateApplyReportGroupService()
        {
            var dataAccess = await GetDataAccess();

            return new ApplyReportGroupService(applicationClient, documentManager, new ApplyUserClient(GetDialogClient()), dataAccess.ElementAccess, dataAccess.CalendarAccess, dataAccess.CalendarInfoProvider, dataAccess.DataInstance, dataAccess.ReportSettings);
        }

        /// <summary>
        /// The active workbook is dereferenced without a null check, so callers need an active
        /// workbook.
        /// </summary>
        private IDialogClientAsync GetDialogClient()
        {
            var activeWorkbookClient = applicationClient.GetActiveWorkbookClient();

            return activeWorkbookClient.DialogClient;
        }

        /// <summary>
        /// Returns the subtree in pre-order, with the root first and then each child's subtree. For
        /// example, A with children B (child C) and D gives A, B, C, D.
        /// </summary>
        private static List<IdentityTreeItem> GetRecursively(IdentityTreeItem root)
        {
            var result = new List<IdentityTreeItem>() { root };

            foreach (var child in root.Children.Cast<IdentityTreeItem>())
            {
                result.AddRange(GetRecursively(child));
            }

            return result;
        }

        /// <summary>
        /// Null items are skipped and selectable groups are expanded to their whole subtree, and
        /// the result is sorted by Id. Duplicates are kept, so selecting a group together with one
        /// of its children lists that child twice. For example, Ids 5 and 2, where 5 is a group
        /// containing 7, give 2, 5, 7.
        /// </summary>
        private static List<EntityIdentity> GetEntitiesToApply(IEnumerable<ITreeItem> items)
        {
            var result = new List<IdentityTreeItem>();

            foreach (var it in items.Cast<IdentityTreeItem>().Where(i => i != null))
            {
                if (it.SelectableGroup)
                {
                    result.AddRange(GetRecursively(it));
                }
                else
                {
                    result.Add(it);
                }
            }

            return result.OrderBy(i => i.Id).Select(t => t.Value).Cast<EntityIdentity>().ToList();
        }

        /// <summary>
        /// With no active sheet this returns false, so applying is not blocked on that ground.
        /// </summary>
        private bool IsSetValuesEnabledOnActiveSheet(IWorkbookClient activeWorkbookClient)
        {
            var worksheetClient = activeWorkbookClient.GetActiveWorksheetClient();

            if (worksheetClient == null)
            {
                return false;
            }

            var sheetId = worksheetClient.GetSheetId();

            return setValuesInfoProvider.IsSetValuesEnabled(activeWorkbookClient.Identity, sheetId);
        }

        private async Task<DataAccess> GetDataAccess()
        {
            // The four data access objects are fetched one after another, each awaited before the
            // next starts.
            var elementAccess = await dataAccessClient.CreateElementAccessAsync().ConfigureAwait(true);
            var calendarAccess = await dataAccessClient.CreateCalendarElementAccessAsync();
            var calendarInfoProvider = await dataAccessClient.CreateCalendarInfoProviderAsync();
            var dataInstance = await dataAccessClient.GetDataInstanceAsync();
            // Report settings are looked up from the shared definition provider by the data
            // instance's adapter id.
            var reportSettings = DataAdapterDefinitionProvider.Instance.GetReportSettings(dataInstance.DataAdapterId);
            return new DataAccess
            {
                ElementAccess = elementAccess,
                CalendarAccess = calendarAccess,
                CalendarInfoProvider = calendarInfoProvider,
                DataInstance = dataInstance,
                ReportSettings = reportSettings,
            };
        }

        /// <summary>
        /// Bundles the five data access objects so that both factory methods take the same inputs
        /// from a single fetch.
        /// </summary>
        private class DataAccess
        {
            public IReportElementAccess ElementAccess { get; set; }

            public ICalendarElementAccessAsync CalendarAccess { get; set; }

            public ICalendarInfoProviderAsync CalendarInfoProvider { get; set; }

            public DataInstance DataInstance { get; set; }

            public IReportSettings ReportSettings { get; set; }
        }
    }
}
