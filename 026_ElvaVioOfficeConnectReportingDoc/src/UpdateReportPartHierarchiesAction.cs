/*
 * Refreshes the hierarchies of a set of root report parts in a workbook as one reversible action.
 * Execute snapshots the affected sheets' definitions and groups the roots by sheet. For each root
 * it asks PartExpansionInfoHelper whether to leave, collapse or expand it, then carries that out
 * through CollapseReportPartAction or ExpandReportPartAction. Row and column shifts caused by
 * dynamic hierarchies are collected per sheet in CellAddressOffsetResult, and each sheet is
 * recorded as updated or as blocked by a limit. Revert restores the snapshot, and the cancellation
 * token is checked between sheets, between roots and before each expansion update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class UpdateReportPartHierarchiesAction : ReversibleAction
    {
        private readonly DocumentManager documentManager;
        private readonly ILocationManager locationManager;
        private readonly IWorkbookClient workbookClient;
        /// <summary>
        /// Never null or empty, which the constructor checks; their locations decide which sheets
        /// are snapshotted and processed.
        /// </summary>
        private readonly IEnumerable<ReportPart> rootParts;
        private readonly DataInstance instance;
        private readonly DataSession dataSession;
        private readonly DateTime reportDate;
        private readonly string bookName;
        /// <summary>
        /// Resolved once in the constructor from the workbook's document id; UpdateHierarchy uses
        /// this, while Execute looks the document up again.
        /// </summary>
        private readonly Document document;
        private readonly IExpansionFilter expansionFilter;
        private readonly bool updateRootOnly;
        private readonly ISettingsProvider settingsProvider;
        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// Cleared at the start of each Execute and read through GetUpdatedLocations.
        /// </summary>
        private readonly List<UpdatedHierarchyLocationInfo> updatedLocationInfo = new List<UpdatedHierarchyLocationInfo>();
        /// <summary>
        /// Holds sheets with a successful collapse or an expansion within sheet limits. Execute
        /// never clears it, only Revert does, and whether it is non-empty decides Execute's result.
        /// </summary>
        private readonly HashSet<Sheet> updatedSheets = new HashSet<Sheet>();
        /// <summary>
        /// Holds sheets skipped because an expansion exceeded sheet limits or hit any limit other
        /// than ExpansionDescendants.
        /// </summary>
        private readonly HashSet<Sheet> sheetsNotUpdatedDueToReportLimits = new HashSet<Sheet>();
        private readonly HashSet<Sheet> sheetsNotUpdatedDueToExpansionDescendantsLimits = new HashSet<Sheet>();
        /// <summary>
        /// Pairs of sheet id and milliseconds spent on that sheet; each Execute appends to it and
        /// nothing clears it.
        /// </summary>
        private readonly List<KeyValuePair<Guid, long>> updateHierarchyActionTimes = new List<KeyValuePair<Guid, long>>();

        // The report definitions as they were before Execute, for Revert.
        private ReportDefinitionSnapshot snapshot;

        public CellAddressOffsetResult CellAddressOffsetResult { get; } = new CellAddressOffsetResult();

        public IEnumerable<Sheet> UpdatedSheets
        {
            get
            {
                return updatedSheets;
            }
        }

        /// <summary>
        /// Exposes only the report-limit set; sheets blocked by descendant limits are in the next
        /// property.
        /// </summary>
        public IEnumerable<Sheet> SheetsNotUpdatedDueToLimitations
        {
            get
            {
                return sheetsNotUpdatedDueToReportLimits;
            }
        }

        public IEnumerable<Sheet> SheetsNotUpdatedDueToExpansionDescendantsLimits
        {
            get
            {
                return sheetsNotUpdatedDueToExpansionDescendantsLimits;
            }
        }

        public IEnumerable<KeyValuePair<Guid, long>> UpdateHierarchyActionTimes
        {
            get
            {
                // Wrapped read-only so callers cannot add timings.
                return updateHierarchyActionTimes.AsReadOnly();
            }
        }

        public UpdateReportPartHierarchiesAction(
            DocumentManager documentManager,
            ILocationManager locationManager,
            IWorkbookClient workbookClient,
            DataSession dataSession,
            DateTime reportDate,
            IEnumerable<ReportPart> rootParts,
            IExpansionFilter expansionFilter,
            bool updateRootOnly,
            ISettingsProvider settingsProvider,
            CancellationToken cancellationToken)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));

            // IsNullOrEmpty covers both a null value and an empty sequence, so an empty array
            // throws here.
            if (rootParts.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(rootParts));
            }

            this.dataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            this.rootParts = rootParts;
            this.instance = dataSession.DataInstance;
            this.reportDate = reportDate;
            this.bookName = this.workbookClient.FullName;
            this.document = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
            this.expansionFilter = expansionFilter;
            this.updateRootOnly = updateRootOnly;
            this.settingsProvider = settingsProvider;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Hands the new locations recorded during the last Execute to
        /// UpdatedHierarchyLocationInfo.UpdateLocations together with the location manager. Before
        /// any Execute, the list is empty.
        /// </summary>
        public IEnumerable<UpdatedHierarchyLocationInfo> GetUpdatedLocations()
        {
            return UpdatedHierarchyLocationInfo.UpdateLocations(this.updatedLocationInfo, this.locationManager);
        }

        protected override ActionResult ExecuteInternal()
        {
            this.updatedLocationInfo.Clear();
            Document doc = this.documentManager.GetDocument(this.workbookClient.GetDocumentId());
            // The snapshot is taken before any change, from the sheets holding the root parts, so
            // Revert can restore their definitions.
            this.snapshot = ReportDefinitionSnapshot.OfSheets(doc, this.rootParts.Select(p => doc.GetSheet(p.Location.GetSheetInfo().SheetKey)).ToArray());
            Stopwatch stopwatch = new Stopwatch();

            // Groups the roots by sheet and orders each group rows first, then columns, then other
            // location types. OrderBy is stable, so roots of the same type keep their input order.
            IEnumerable<ValueTuple<Guid, IOrderedEnumerable<ReportPart>>> rootParts = this.rootParts.GroupBy((ReportPart p) => p.Location.GetSheetInfo().SheetKey).Select((IGrouping<Guid, ReportPart> g) => new ValueTuple<Guid, IOrderedEnumerable<ReportPart>>(g.Key, g.OrderBy(new Func<ReportPart, int>(this.GetPartLocationTypeSortOrder))));

            foreach (var t in rootParts)
            {
                Guid sheetId = t.Item1;
                IOrderedEnumerable<ReportPart> parts = t.Item2;
                stopwatch.Restart();

                // Checked after the restart, so a sheet reached after cancellation breaks out
                // before any timing is recorded for it.
                if (this.cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                Sheet sheet = doc.GetSheet(sheetId);
                CellAddressCombinedOffsets sheetOffset = null;
                // Created lazily and registered on first use, so a sheet whose roots cause no
                // shift gets no entry in CellAddressOffsetResult.
                CellAddressCombinedOffsets GetSheetOffset()
                {
                    if (sheetOffset == null)
                    {
                        sheetOffset = new CellAddressCombinedOffsets();
                        this.CellAddressOffsetResult.AddSheetOffset(sheet.Id, sheetOffset);
                    }
                    return sheetOffset;
                }

                ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                var worksheetClient = this.workbookClient.GetWorksheetClient(sheetId);
                foreach (ReportPart root in parts)
                {
                    // This break leaves only the roots loop; the sheet's time is still recorded,
                    // and the outer check then stops the sheet loop.
                    if (this.cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    ExpansionOffsetInfo expansionOffsetInfo = this.UpdateHierarchy(worksheetClient, sheetDefinition, root);
                    if (expansionOffsetInfo != null)
                    {
                        // A target in row 0 is recorded as a column offset at its column; any
                        // other target is recorded as a row offset at its row.
                        if (expansionOffsetInfo.Target.Row == 0)
                        {
                            GetSheetOffset().AddColumnOffset(expansionOffsetInfo.Target.Column, expansionOffsetInfo.Offset, expansionOffsetInfo.IsBefore);
                        }
                        else
                        {
                            GetSheetOffset().AddRowOffset(expansionOffsetInfo.Target.Row, expansionOffsetInfo.Offset, expansionOffsetInfo.IsBefore);
                        }
                    }
                }

                stopwatch.Stop();
                this.updateHierarchyActionTimes.Add(new KeyValuePair<Guid, long>(sheetId, stopwatch.ElapsedMilliseconds));
            }

            // Success needs at least one updated sheet. If every sheet was skipped for limits, no
            // change event is raised and the result is Failed.
            if (this.updatedSheets.Count > 0)
            {
                this.documentManager.OnDocumentChanged(
                    this,
                    new DocumentChangedEventArgs(
                        doc,
                        this.updatedSheets,
                        DocumentChangeType.ReportRefresh));

                return ActionResult.Success;
            }

            return ActionResult.Failed;
        }

        protected override ActionResult RevertInternal()
        {
            // Requires a prior Execute, which sets the snapshot; the limit sets, timings and
            // offsets are left as they were.
            this.snapshot.Restore(this.documentManager, this);
            this.updatedSheets.Clear();
            return ActionResult.Success;
        }

        /// <summary>
        /// Holds the signed count by which a dynamic hierarchy grew or shrank at its root cell, and
        /// whether that growth lies before the root.
        /// </summary>
        private sealed class ExpansionOffsetInfo
        {
            public CellAddress Target { get; }

            public int Offset { get; }

            public bool IsBefore { get; }

            public ExpansionOffsetInfo(CellAddress target, int offset, bool isBefore)
            {
                Target = target;
                Offset = offset;
                IsBefore = isBefore;
            }
        }

        /// <summary>
        /// Decides and applies the update for one root and returns the shift it caused. It returns
        /// null when nothing moved: sheet not found, cancelled, no action, a failed collapse, a
        /// non-dynamic hierarchy or a zero net change.
        /// </summary>
        private ExpansionOffsetInfo UpdateHierarchy(IWorksheetClient worksheetClient, ReportSheetDefinition sheetDefinition, ReportPart root)
        {
            Sheet sheet = GetSheet(this.document, worksheetClient);
            if (sheet == null)
            {
                return null;
            }

            // The two counts are summed as long so they cannot overflow, then clamped to int. For
            // example, 10 existing descendants plus int.MaxValue allowed gives a threshold of
            // int.MaxValue.
            long totalMaximumAllowedDescendantsCountForReportPart = (long)sheetDefinition.GetDescendantPartsCount(root.Location) + (long)ExpandReportPartAction.GetMaximumAllowedDescendantsCountForSheet(worksheetClient, root.Location);
            int numberOfDescendantsThresholdForReportPartLimit = totalMaximumAllowedDescendantsCountForReportPart < int.MaxValue ? (int)totalMaximumAllowedDescendantsCountForReportPart : int.MaxValue;

            ExpansionLimitCollection expansionLimit = new ExpansionLimitCollection(numberOfDescendantsThresholdForReportPartLimit, this.settingsProvider.GetMaximumExpansionCount());
            PartExpansionInfoHelper updatePartHierarchyHelper = new PartExpansionInfoHelper(expansionLimit);

            ClientInstanceDataAccess dataAccess = new ClientInstanceDataAccess(this.dataSession);
            // Read before the filter context is set and before any change, so it holds the
            // pre-update descendants that the offsets below are measured against.
            PartExpansionInfo currentExpansionInfo = updatePartHierarchyHelper.GetExpansionInfo(sheetDefinition, root, dataAccess, this.updateRootOnly);

            UpdatePartExpansionResult expansion;
            try
            {
                // When a filter is given, it is pointed at this sheet and root before the helper
                // consults it.
                expansionFilter?.SetContext(sheet, root);

                if (this.cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                expansion = updatePartHierarchyHelper.UpdateExpansionInfo(
                    currentExpansionInfo,
                    root,
                    sheetDefinition,
                    dataAccess,
                    this.reportDate,
                    this.expansionFilter,
                    this.cancellationToken);
            }
            catch (ExpansionOutOfRangeException outOfRangeException)
            {
                // A limit breach becomes no action. ExpansionDescendants, and UserDefined since it
                // shares that value, sends the sheet to the descendant set; any other limit sends
                // it to the report set, and other exceptions propagate.
                expansion = new UpdatePartExpansionResult(UpdatePartExpansionAction.None);
                if (outOfRangeException.ExceededLimit == ExpansionLimitType.ExpansionDescendants)
                {
                    this.sheetsNotUpdatedDueToExpansionDescendantsLimits.Add(sheet);
                }
                else
                {
                    this.sheetsNotUpdatedDueToReportLimits.Add(sheet);
                }
            }

            // Passed through to AddRowOffset or AddColumnOffset along with the offset.
            bool isBefore = !currentExpansionInfo.HierarchyOptions.ExpandAfter;

            switch (expansion.Action)
            {
                case UpdatePartExpansionAction.None:
                    return null;
                case UpdatePartExpansionAction.Collapse:
                    // A failed collapse returns no offset, because nothing was removed.
                    bool reportPartCollapsed = CollapseReportPartAction.Execute(
                        this.locationManager,
                        this.bookName,
                        sheetDefinition,
                        worksheetClient,
                        root.Location);
                    if (reportPartCollapsed)
                    {
                        // Re-creates a dynamic hierarchy root at the same location from the
                        // pre-update entities and options.
                        if (expansion.RetainHierarchy)
                        {
                            sheetDefinition.CreateDynamicHierarchyRoot(
                                root.Location,
                                currentExpansionInfo.ExpandEntities,
                                currentExpansionInfo.HierarchyOptions);
                        }
                        this.updatedSheets.Add(sheet);
                    }

                    if (!reportPartCollapsed || !currentExpansionInfo.HierarchyOptions.IsDynamic)
                    {
                        return null;
                    }

                    // The offset is minus the previous descendant count, so collapsing 5
                    // descendants gives -5.
                    return new ExpansionOffsetInfo(root.Location.GetCellAddress(), -1 * currentExpansionInfo.GetDescendantsCount(), isBefore);
                case UpdatePartExpansionAction.Expand:
                    ExpandReportPartResults expansionResults = ExpandReportPartAction.Expand(
                        this.locationManager,
                        this.document,
                        this.bookName,
                        worksheetClient,
                        sheetDefinition,
                        root.Location,
                        this.instance,
                        expansion.UpdatedExpansionInfo);
                    // New locations are recorded even when the sheet exceeded its limits.
                    if (expansionResults.NewLocations.Any())
                    {
                        this.updatedLocationInfo.Add(new UpdatedHierarchyLocationInfo(sheet.Id, expansionResults.NewLocations, expansion.UpdatedExpansionInfo.ExcludeFromDescriptionTypes));
                    }

                    // A sheet over its limits counts as not updated, even though the expansion
                    // ran.
                    if (expansionResults.ExceedsSheetLimits)
                    {
                        this.sheetsNotUpdatedDueToReportLimits.Add(sheet);
                    }
                    else
                    {
                        this.updatedSheets.Add(sheet);
                    }

                    if (!currentExpansionInfo.HierarchyOptions.IsDynamic)
                    {
                        return null;
                    }

                    // The net change: 8 new descendants against 5 before gives +3, and 5 against 8
                    // gives -3.
                    int offset = expansion.NewDescendantsCount - currentExpansionInfo.GetDescendantsCount();
                    if (offset == 0)
                    {
                        return null;
                    }

                    return new ExpansionOffsetInfo(root.Location.GetCellAddress(), offset, isBefore);
                default:
                    return null;
            }
        }

        private static Sheet GetSheet(Document document, IWorksheetClient worksheetClient)
        {
            // An empty id, or one the document does not know, makes UpdateHierarchy skip the root.
            Guid sheetId = worksheetClient.GetSheetId();
            if (sheetId == Guid.Empty)
            {
                return null;
            }

            return document.GetSheet(sheetId);
        }

        /// <summary>
        /// Sort key of 0 for rows, 1 for columns and int.MaxValue for any other location type, so
        /// rows are updated before columns on each sheet.
        /// </summary>
        private int GetPartLocationTypeSortOrder(ReportPart part)
        {
            if (part.Location.LocationInfo.TargetIdentity == LocationInfo.RowLocationInfoIdentity)
            {
                return 0;
            }

            if (part.Location.LocationInfo.TargetIdentity == LocationInfo.ColumnLocationInfoIdentity)
            {
                return 1;
            }

            return int.MaxValue;
        }
    }
}
