/*
 * Finds, replaces and removes report elements by working out which report parts on the workbook's
 * report sheets contain the given element identities, then acting at those parts' locations.
 * FindAll is the shared search: it walks the document's sheets in order, keeps those in scope that
 * have a report sheet definition, and sorts each sheet's matching part locations with the injected
 * comparer. FindNext, Replace and Remove use the single selected cell from the location provider
 * to pick one occurrence, while ReplaceAll and RemoveAll act on every found location. Replacing
 * goes through a replace action; removing calls each part's own replace and raises one
 * sheet-changed notification per sheet that changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Finds, replaces and removes report elements in the report parts of a workbook's document.
    /// Parts are visited sheet by sheet in document order and, within a sheet, in location order.
    /// </summary>
    public class FindReplaceService : IFindReplaceService
    {
        private readonly IWorkbookClient workbookClient;
        private readonly IReplaceUserClient replaceUserClient;
        private readonly DataSession dataSession;
        private readonly Document document;
        /// <summary>
        /// Supplies the selected cell, which FindNext, Replace and Remove use to choose one
        /// occurrence.
        /// </summary>
        private readonly ILocationProvider locationProvider;
        /// <summary>
        /// Orders part locations within one sheet only; the order of sheets comes from the
        /// document.
        /// </summary>
        private readonly IComparer<Location> locationComparer;
        private readonly DocumentManager documentManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="FindReplaceService"/> class.
        /// </summary>
        public FindReplaceService(
            ISpreadsheetApplicationClient applicationClient,
            IWorkbookClient workbookClient,
            IReplaceUserClient replaceUserClient,
            DataSession dataSession,
            Document document,
            ILocationProvider locationProvider,
            IComparer<Location> locationComparer,
            DocumentManager documentManager,
            IReportElementResultProvider reportElementResultProvider)
        {
            Throw.IfNull(applicationClient, nameof(applicationClient));
            this.workbookClient = Throw.IfNull(workbookClient, nameof(workbookClient));
            this.replaceUserClient = Throw.IfNull(replaceUserClient, nameof(replaceUserClient));
            this.dataSession = Throw.IfNull(dataSession, nameof(dataSession));
            this.document = Throw.IfNull(document, nameof(document));
            this.locationProvider = Throw.IfNull(locationProvider, nameof(locationProvider));
            this.locationComparer = Throw.IfNull(locationComparer, nameof(locationComparer));
            this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
            Throw.IfNull(reportElementResultProvider, nameof(reportElementResultProvider));
        }

        /// <inheritdoc />
        public Location FindNext(FindReplaceScope scope, IEnumerable<ReportElementIdentity> identities)
        {
            // FindAll returns locations in document sheet order and then comparer order, so
            // found[0] is the first occurrence in the workbook and also the wrap-around target.
            var found = this.FindAll(scope, identities).ToList();
            if (found.Count == 0)
            {
                return null;
            }

            var selected = this.GetSelectedLocationInfo();
            if (selected == null)
            {
                // With no selection the search starts from the top of the workbook.
                return found[0];
            }

            // The next occurrence is the first one after the selected cell on the active sheet, or
            // else the first one on a later sheet; past the last one the search wraps around.
            var selectedSheetKey = LocationHelper.GetSheetInfo(selected).SheetKey;
            var selectedAddress = LocationHelper.GetCellAddress(selected);
            var sheetOrder = this.document.Sheets.Select(s => s.Id).ToList();
            // If the selected sheet is not among the document's sheets, IndexOf gives -1, so the
            // first found location is returned.
            var selectedSheetIndex = sheetOrder.IndexOf(selectedSheetKey);

            foreach (var location in found)
            {
                var sheetIndex = sheetOrder.IndexOf(LocationHelper.GetSheetInfo(location).SheetKey);
                if (sheetIndex > selectedSheetIndex)
                {
                    return location;
                }

                if (sheetIndex == selectedSheetIndex)
                {
                    var address = LocationHelper.GetCellAddress(location);
                    // Only occurrences strictly after the selection count, so the selected cell
                    // itself is skipped and repeated calls move forward. Example: with B5 (row 5,
                    // column 2) selected on the second sheet and matches at A5 and C5 there, A5
                    // fails (same row, column 1) and C5 is returned; with no match after B5 on
                    // that sheet or a later one, the loop falls through to found[0].
                    if (address.Row > selectedAddress.Row || (address.Row == selectedAddress.Row && address.Column > selectedAddress.Column))
                    {
                        return location;
                    }
                }
            }

            return found[0];
        }

        /// <inheritdoc />
        public IEnumerable<Location> FindAll(FindReplaceScope scope, IEnumerable<ReportElementIdentity> identities)
        {
            // A null identity list throws, and an empty one finds nothing without touching any
            // sheet.
            Throw.IfNull(identities, nameof(identities));

            // Materialized once because the same list is passed to every part's ContainsElements
            // check.
            var identityList = identities.ToList();
            if (identityList.Count == 0)
            {
                return Enumerable.Empty<Location>();
            }

            var locations = new List<Location>();
            foreach (var sheet in this.GetSheetsInScope(scope))
            {
                var sheetLocations = new List<Location>();
                foreach (var part in sheet.GetDefinition<ReportSheetDefinition>().GetParts())
                {
                    // Parts are matched on element name, using the session's current data
                    // instance.
                    if (part.ContainsElements(this.dataSession.DataInstance, identityList, ReportElementFilterOptions.Name))
                    {
                        sheetLocations.Add(part.Location);
                    }
                }

                // Sorting per sheet before appending keeps the document's sheet order across
                // sheets while ordering parts inside each sheet.
                sheetLocations.Sort(this.locationComparer);
                locations.AddRange(sheetLocations);
            }

            return locations;
        }

        /// <inheritdoc />
        public ReplaceResult Replace(IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
        {
            // When the rule rejects the identities, the user has already been shown its error, and
            // nothing is searched or changed.
            if (!this.AreIdentitiesDifferent(existingIdentities, newIdentities))
            {
                return ReplaceResult.Noop;
            }

            // Only the part at the selected cell is replaced; no selection, or a selected cell
            // that holds no matching part, gives NotFound.
            var location = this.GetSelectedOccurrence(existingIdentities);
            if (location == null)
            {
                return ReplaceResult.NotFound;
            }

            var results = this.ReplaceAt(new[] { location }, existingIdentities, newIdentities);
            // The action may yield no result for the location, which is reported as NotFound;
            // otherwise the part's result is narrowed by ToSingleResult.
            return ToSingleResult(results.FirstOrDefault()?.ReplaceResult ?? ReplaceResult.NotFound);
        }

        /// <inheritdoc />
        public IEnumerable<ReportPartReplaceResult> ReplaceAll(FindReplaceScope scope, IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
        {
            if (!this.AreIdentitiesDifferent(existingIdentities, newIdentities))
            {
                return Enumerable.Empty<ReportPartReplaceResult>();
            }

            // Every found part is handed to the replace action in one batch.
            var locations = this.FindAll(scope, existingIdentities).ToList();
            if (locations.Count == 0)
            {
                return Enumerable.Empty<ReportPartReplaceResult>();
            }

            return this.ReplaceAt(locations, existingIdentities, newIdentities);
        }

        /// <inheritdoc />
        public ReplaceResult Remove(IEnumerable<ReportElementIdentity> existingIdentities)
        {
            // Unlike Replace, no identity comparison runs first, since there are no new identities
            // to compare against.
            var location = this.GetSelectedOccurrence(existingIdentities);
            if (location == null)
            {
                return ReplaceResult.NotFound;
            }

            var results = this.RemoveAt(new[] { location }, existingIdentities);
            return ToSingleResult(results.FirstOrDefault()?.ReplaceResult ?? ReplaceResult.NotFound);
        }

        /// <inheritdoc />
        public IEnumerable<ReportPartReplaceResult> RemoveAll(FindReplaceScope scope, IEnumerable<ReportElementIdentity> existingIdentities)
        {
            // No matches return an empty sequence and raise no sheet change.
            var locations = this.FindAll(scope, existingIdentities).ToList();
            if (locations.Count == 0)
            {
                return Enumerable.Empty<ReportPartReplaceResult>();
            }

            return this.RemoveAt(locations, existingIdentities);
        }

        /// <summary>
        /// Collapses a per-part result into the outcomes of a single operation. For example,
        /// Removed or HierarchiesChanged become Success, MultipleElementsOfSameTypeNotAllowed
        /// becomes the type-collision failure, and any value not listed, such as None, becomes
        /// Noop.
        /// </summary>
        private static ReplaceResult ToSingleResult(ReplaceResult result)
        {
            // The single replace reports only success, not found, a type collision or nothing done.
            switch (result)
            {
                case ReplaceResult.Success:
                case ReplaceResult.Removed:
                case ReplaceResult.HierarchyRemoved:
                case ReplaceResult.HierarchiesChanged:
                    return ReplaceResult.Success;
                case ReplaceResult.MultipleElementsOfSameTypeNotAllowed:
                case ReplaceResult.ReplaceExistingTypeCollisionFailure:
                    return ReplaceResult.ReplaceExistingTypeCollisionFailure;
                case ReplaceResult.NoMatchFound:
                case ReplaceResult.NotFound:
                    return ReplaceResult.NotFound;
                default:
                    return ReplaceResult.Noop;
            }
        }

        private bool AreIdentitiesDifferent(IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
        {
            // The rule compares the existing and new identities; an invalid result shows its error
            // message through the replace user client before false is returned.
            var rule = new FindAndReplaceEntitiesDifferRule(existingIdentities, newIdentities);
            var result = rule.IsValid();
            if (!result.IsValid)
            {
                this.replaceUserClient.ShowError(result.ErrorMessage);
            }

            return result.IsValid;
        }

        private IEnumerable<Sheet> GetSheetsInScope(FindReplaceScope scope)
        {
            IEnumerable<Sheet> sheets = this.document.Sheets;
            if (scope == FindReplaceScope.SelectedSheets)
            {
                // Selected sheet names from the workbook are matched to document sheets ignoring
                // case.
                var selectedNames = new HashSet<string>(this.workbookClient.SelectedSheetNames, StringComparer.OrdinalIgnoreCase);
                sheets = sheets.Where(s => selectedNames.Contains(s.Name));
            }

            // Dropping sheets without a report sheet definition lets FindAll call GetParts on the
            // definition without a null check.
            return sheets.Where(s => s.GetDefinition<ReportSheetDefinition>() != null);
        }

        private ILocationInfo GetSelectedLocationInfo()
        {
            // Asks for at most one selected location; a null list and an empty one both give null.
            return this.locationProvider.GetSelectedLocations(1)?.FirstOrDefault();
        }

        private Location GetSelectedOccurrence(IEnumerable<ReportElementIdentity> existingIdentities)
        {
            var selected = this.GetSelectedLocationInfo();
            if (selected == null)
            {
                return null;
            }

            // Only the occurrence at the selected cell is replaced; the selection is matched on
            // sheet and cell address.
            var selectedSheetKey = LocationHelper.GetSheetInfo(selected).SheetKey;
            var selectedAddress = LocationHelper.GetCellAddress(selected);
            // Searches the whole book whatever the caller's scope, and keeps the first match on
            // the selected sheet whose cell address equals the selected cell.
            return this.FindAll(FindReplaceScope.Book, existingIdentities)
                .FirstOrDefault(l => LocationHelper.GetSheetInfo(l).SheetKey == selectedSheetKey && LocationHelper.GetCellAddress(l) == selectedAddress);
        }

        private IEnumerable<ReportPartReplaceResult> ReplaceAt(IEnumerable<Location> locations, IEnumerable<ReportElementIdentity> existingIdentities, IEnumerable<ReportElementIdentity> newIdentities)
        {
            var action = new ReplaceReportElementsAction(
                this.documentManager,
                this.document,
                locations,
                this.dataSession.DataInstance,
                existingIdentities,
                newIdentities,
                this.workbookClient.LocationManager);
            // Execute must run before ReplaceResults is read; ToList copies the results into a
            // fixed list for the caller.
            action.Execute();

            return action.ReplaceResults.ToList();
        }

        private IEnumerable<ReportPartReplaceResult> RemoveAt(IEnumerable<Location> locations, IEnumerable<ReportElementIdentity> existingIdentities)
        {
            var results = new List<ReportPartReplaceResult>();
            // Grouping by sheet lets each sheet's definition be fetched once and its change be
            // raised once.
            foreach (var sheetLocations in locations.GroupBy(l => LocationHelper.GetSheetInfo(l).SheetKey))
            {
                var sheet = this.document.GetSheet(sheetLocations.Key);
                var definition = sheet?.GetDefinition<ReportSheetDefinition>();
                // Sheets that are gone or have no report definition are skipped and add no result.
                if (definition == null)
                {
                    continue;
                }

                var changedLocations = new List<Location>();
                foreach (var location in sheetLocations)
                {
                    var part = definition.GetPart(location);
                    if (part == null)
                    {
                        // A location with no part adds no result, so Remove then reports NotFound.
                        continue;
                    }

                    // As with replacing, parts inside a hierarchy are left alone.
                    if (definition.HasHierarchies && definition.IsPartInHierarchy(location))
                    {
                        results.Add(new ReportPartReplaceResult(ReplaceResult.None, location));
                        continue;
                    }

                    // Removal reuses the part's replace with null as the new identities.
                    var result = part.Replace(this.dataSession.DataInstance, existingIdentities, null);
                    results.Add(new ReportPartReplaceResult(result, location));
                    // Only a Success result marks the location as changed for the notification
                    // below.
                    if (result == ReplaceResult.Success)
                    {
                        changedLocations.Add(location);
                    }
                }

                // One change notification per sheet, listing just the changed locations; a sheet
                // where nothing succeeded raises none.
                if (changedLocations.Count > 0)
                {
                    this.documentManager.OnSheetChanged(
                        this,
                        new ReportDefinitionChangedEventArgs(sheet, this.document, ReportDefinitionChangeType.Any, changedLocations));
                }
            }

            return results;
        }
    }
}
