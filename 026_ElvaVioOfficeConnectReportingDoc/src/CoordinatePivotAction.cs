/*
 * Builds a new report sheet that pivots one row element against optional column elements, and can
 * undo it. Execute adds the sheet, then creates one row location and, if column elements exist,
 * one column location in a single batch call to the location manager. It then attaches a report
 * part with criteria to each location, sets sheet-level criteria from any filters, and may add a
 * dynamic row hierarchy. Locations, parts and the row location are matched through fresh Guid
 * correlation ids. Revert removes the stored locations and the added sheet, so it depends on state
 * that Execute saved.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions.ActionInputs;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class CoordinatePivotAction : ReversibleAction
    {
        /// <summary>
        /// Holds every location Execute created. NewLocations exposes it, and Revert passes it to
        /// the location manager for removal.
        /// </summary>
        private readonly List<Location> newLocations = new List<Location>();
        public IEnumerable<Location> NewLocations => this.newLocations;
        /// <summary>
        /// Set in AddSheet and read by the location builder, so AddSheet must run before
        /// GetCreateElementsLocationsArguments.
        /// </summary>
        private string bookName;
        private Location newRowLocation;
        private readonly CoordinatePivotActionInput actionInput;
        /// <summary>
        /// Computed once from the filter elements, then used both to enable sheet criteria and to
        /// decide whether they are built.
        /// </summary>
        private readonly bool hasFilters;
        /// <summary>
        /// Kept so that Revert removes the same sheet object that Execute added.
        /// </summary>
        private Sheet addedSheet;

        public CoordinatePivotAction(CoordinatePivotActionInput actionInput)
        {
            this.actionInput = actionInput ?? throw new ArgumentNullException(nameof(actionInput));
            this.hasFilters = actionInput.SelectionResult.FilterElements.Any();
        }

        /// <inheritdoc />
        protected override ActionResult ExecuteInternal()
        {
            (Sheet newSheet, SheetInfo newSheetInfo, ReportSheetDefinition newReportSheetDefinition) = this.AddSheet();
            // The out id marks the row location among the batch results, so the row part can be
            // found after creation.
            var correlationIdCreateElementsLocationsArgs = this.GetCreateElementsLocationsArguments(newSheetInfo, out var rowCorrelationId);
            var correlationIdCreateLocationsResults = this.AddSheetParts(newReportSheetDefinition, correlationIdCreateElementsLocationsArgs.correlationIdResults, correlationIdCreateElementsLocationsArgs.createLocationResults);
            foreach (var createLocationResult in correlationIdCreateLocationsResults)
            {
                this.newLocations.Add(createLocationResult.Value.Location);
            }
            // The indexer throws if the location manager returned no result for the row's
            // correlation id.
            this.newRowLocation = correlationIdCreateLocationsResults[rowCorrelationId].Location;

            if (this.hasFilters)
            {
                var reportCriteria = this.CreateCriteria(this.actionInput.SelectionResult.FilterElements);
                newReportSheetDefinition.Criteria = reportCriteria;
            }

            // The hierarchy root is anchored at the row location and covers only the row element,
            // not the additional start-row elements.
            if (this.actionInput.SelectionResult.CoordinatePivotUserSelection.HierarchyType != HierarchyType.None)
            {
                var options = this.CreateDynamicRowHierarchyOptions();
                newReportSheetDefinition.CreateDynamicHierarchyRoot(this.newRowLocation, new[] { this.actionInput.SelectionResult.CoordinatePivotUserSelection.RowElement }, options);
            }

            // Raised only after parts, criteria and hierarchy are all in place, so listeners see
            // the finished sheet.
            this.actionInput.DocumentManager.OnDocumentChanged(this.actionInput.DocumentManager,
                new DocumentChangedEventArgs(this.actionInput.Document,
                    newSheet,
                    DocumentChangeType.CoordinatePivotAdditions));

            return new ActionResult(ActionEndState.Success);
        }

        protected override ActionResult RevertInternal()
        {
            // The sheet that Execute added to the document is removed with the locations created
            // for its parts.
            this.actionInput.WorkbookClient.LocationManager.RemoveLocations(this.newLocations);
            // Clearing the list and the row location returns the action's state to what it was
            // before Execute, so NewLocations is empty again.
            this.newLocations.Clear();
            this.newRowLocation = null;
            this.actionInput.Document.RemoveSheet(this.addedSheet);

            this.actionInput.DocumentManager.OnDocumentChanged(this.actionInput.DocumentManager,
                new DocumentChangedEventArgs(this.actionInput.Document,
                    this.addedSheet,
                    DocumentChangeType.SheetsRemoved));

            return ActionResult.Success;
        }

        private (Sheet, SheetInfo, ReportSheetDefinition) AddSheet()
        {
            var newSheet = this.actionInput.Document.AddSheet(this.actionInput.SheetName);
            this.addedSheet = newSheet;

            var reportSheetDefinition = newSheet.GetOrCreateReportSheetDefinition();
            // Only the flag is set here. The criteria themselves are assigned in Execute after the
            // parts are built.
            reportSheetDefinition.IsCriteriaEnabled = this.hasFilters;
            reportSheetDefinition.HasChanges = true;

            var newSheetInfo = new SheetInfo(newSheet.Id, newSheet.Name);
            this.bookName = this.actionInput.WorkbookClient.FullName;
            // Points the worksheet client at the new sheet's id.
            this.actionInput.WorksheetClient.SetSheetId(newSheet.Id);

            return (newSheet, newSheetInfo, reportSheetDefinition);
        }

        private (Dictionary<Guid, CreateElementsLocationArguments> correlationIdResults, List<CreateLocationArguments> createLocationResults) GetCreateElementsLocationsArguments(SheetInfo newSheetInfo, out Guid rowCorrelationId)
        {
            var correlationIdResults = new Dictionary<Guid, CreateElementsLocationArguments>();
            var createLocationResults = new List<CreateLocationArguments>();

            // Each call adds one request to both collections under the same fresh Guid, so batch
            // results can later be mapped back to their elements.
            Guid BuildCreateLocationArguments(CellAddress cellAddress, IEnumerable<ReportElementIdentity> elements)
            {
                var correlationId = Guid.NewGuid();
                var locationInfo = LocationHelper.GetLocationInfo(this.bookName, newSheetInfo, cellAddress);
                var createLocationArgument = new CreateLocationArguments(locationInfo, correlationId);
                var createElementsLocationArgs = new CreateElementsLocationArguments(elements, createLocationArgument);
                correlationIdResults.Add(correlationId, createElementsLocationArgs);
                createLocationResults.Add(createLocationArgument);
                return correlationId;
            }

            var startRow = this.actionInput.WorkbookClient.ReportDefaultStartRow;
            // The row part's criteria list the row element first, then the additional elements.
            // For example, row element R with additional A and B gives R, A, B.
            var rowElements = new[] { this.actionInput.SelectionResult.CoordinatePivotUserSelection.RowElement }.Concat(this.actionInput.SelectionResult.AdditionalElementsToApplyToStartRow);

            // The row part sits in column 0 at the default start row. For example, a start row of
            // 5 gives cell (5, 0).
            rowCorrelationId = BuildCreateLocationArguments(new CellAddress(startRow++, 0), rowElements);

            // With no column elements, only the row location is requested, and the batch holds one
            // entry.
            if (this.actionInput.SelectionResult.ColumnElements.Any())
            {
                // The column part sits in row 0 at the default start column. For example, a start
                // column of 3 gives cell (0, 3).
                BuildCreateLocationArguments(new CellAddress(0, this.actionInput.WorkbookClient.ReportDefaultStartColumn), this.actionInput.SelectionResult.ColumnElements);
            }

            return (correlationIdResults, createLocationResults);
        }

        private Dictionary<Guid, CreateLocationResult> AddSheetParts(ReportSheetDefinition newReportSheetDefinition, Dictionary<Guid, CreateElementsLocationArguments> correlationIdCreateElementsLocationsArgs, List<CreateLocationArguments> createLocationsArgs)
        {
            // All locations are created in one call. Results are matched by correlation id, not by
            // position in the list.
            var createLocationsResults = this.actionInput.WorkbookClient.LocationManager.CreateLocations(createLocationsArgs);
            // ToDictionary throws on a duplicate correlation id. Each id is a new Guid, so every
            // result gets its own key.
            var correlationIdCreateLocationsResults = createLocationsResults.ToDictionary(r => r.CorrelationId);

            foreach (var correlationIdCreateElementsLocationsArg in correlationIdCreateElementsLocationsArgs)
            {
                var reportCriteria = this.CreateCriteria(correlationIdCreateElementsLocationsArg.Value.Elements);
                // Each location gets a part whose criteria hold only that location's elements. A
                // missing result throws KeyNotFoundException.
                newReportSheetDefinition.UpdateOrCreatePart(correlationIdCreateLocationsResults[correlationIdCreateElementsLocationsArg.Key].Location, reportCriteria);
            }

            return correlationIdCreateLocationsResults;
        }

        private ReportCriteria CreateCriteria(IEnumerable<ReportElementIdentity> elements)
        {
            var reportCriteria = new ReportCriteria();
            // All elements go into a single element set bound to the session's data instance. An
            // empty input still yields criteria with an empty set.
            var reportElements = reportCriteria.AddElementSet(this.actionInput.DataSession.DataInstance);
            foreach (var element in elements)
            {
                reportElements.AddElementIdentity(element);
            }

            return reportCriteria;
        }

        private HierarchyOptions CreateDynamicRowHierarchyOptions()
        {
            var hierarchyType = this.actionInput.SelectionResult.CoordinatePivotUserSelection.HierarchyType;
            var expandRow = this.actionInput.ApplicationSettings.ExpandRowsBelow;
            var showParentRow = true;
            var excludeUncategorized = this.actionInput.ApplicationSettings.ExcludeUncategorizedOnExpand;
            var excludeElimination = this.actionInput.ApplicationSettings.ExcludeEliminationOnExpand;
            // True for Hierarchy or None. Execute calls this only when the type is not None, so
            // here it is true only for Hierarchy.
            var isAttributeSelectable = hierarchyType == HierarchyType.Hierarchy || hierarchyType == HierarchyType.None;
            var isChildrenSelectable = true;
            // Only Hierarchy uses the user's depth. For example, Hierarchy with ExpandDepth 2
            // gives 2, and any other type gives 0.
            var expandDepth = hierarchyType == HierarchyType.Hierarchy ? this.actionInput.SelectionResult.CoordinatePivotUserSelection.ExpandDepth: 0;
            // Row expansion and the two exclusion flags come from application settings. Parent
            // rows and child selection are always enabled.
            var excludeOpts = HierarchyExcludeOptionsFactory.Create(excludeUncategorized, excludeElimination, isAttributeSelectable, isChildrenSelectable);
            return new HierarchyOptions(hierarchyType, expandDepth, expandRow, excludeOpts, showParentRow);
        }

        // Helper class to correlate the report parts and their indexes as the indexes are not for createLocationResult
        private class CreateElementsLocationArguments
        {
            /// <summary>
            /// Elements supply the criteria for the part created at this entry's location.
            /// </summary>
            public IEnumerable<ReportElementIdentity> Elements { get; }
            /// <summary>
            /// The location request that carries the same correlation id as this entry's dictionary
            /// key.
            /// </summary>
            public CreateLocationArguments CreateLocationArguments { get; }

            public CreateElementsLocationArguments(IEnumerable<ReportElementIdentity> elementIdentity, CreateLocationArguments createLocationArguments)
            {
                this.Elements = elementIdentity;
                this.CreateLocationArguments = createLocationArguments;
            }
        }
    }
}
