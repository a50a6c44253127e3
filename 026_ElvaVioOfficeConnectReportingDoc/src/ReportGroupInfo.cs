using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{

    /// <summary>
    /// Information about a report group.
    /// </summary>
    [DebuggerDisplay("{" + nameof(Group) + ".Id}:{" + nameof(Sheet) + ".Id" + "}")]
    public class ReportGroupInfo
    {
        /// <summary>
        /// Gets the report group.
        /// </summary>
        public ReportGroup Group { get; private set; }

        /// <summary>
        /// Gets the document definition.
        /// </summary>
        public ReportDocumentDefinition DocumentDefinition { get; private set; }

        /// <summary>
        /// Gets the sheet definition.
        /// </summary>
        public ReportSheetDefinition SheetDefinition { get; private set; }

        /// <summary>
        /// Gets the sheet.
        /// </summary>
        public Sheet Sheet { get; private set; }

        /// <summary>
        /// Gets a value indicating whether we have a report group.
        /// </summary>
        public bool HasReportGroup => Group != null;

        /// <summary>
        /// Gets or sets the user response from the prompt to break the report group.
        /// </summary>
        public BreakGroupPromptResponse BreakGroupPromptResponse { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupInfo"/> class.
        /// </summary>
        private ReportGroupInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupInfo"/> class.
        /// </summary>
        /// <param name="group">The <see cref="ReportGroup"/> to apply the changes to.</param>
        /// <param name="documentDefinition">The <see cref="ReportDocumentDefinition"/> containing the group.</param>
        /// <param name="sheetDefinition">The <see cref="ReportSheetDefinition"/> containing the group.</param>
        /// <param name="sheet">The <see cref="Sheet"/> containing the group.</param>
        public ReportGroupInfo(ReportGroup group, ReportDocumentDefinition documentDefinition, ReportSheetDefinition sheetDefinition, Sheet sheet)
        {
            // A null group leaves every property at its default, so the result reports
            // HasReportGroup as false and the other arguments are not checked.
            if (group == null) return;          
            Group = group;
            DocumentDefinition = documentDefinition ?? throw new ArgumentNullException(nameof(documentDefinition));
            SheetDefinition = sheetDefinition ?? throw new ArgumentNullException(nameof(sheetDefinition));
            Sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));

            // New instances start at Cancel, so ApplyToGroup stays false until a caller records
            // the user's ApplyToGroup answer.
            BreakGroupPromptResponse = BreakGroupPromptResponse.Cancel;
        }

        /// <summary>
        /// Gets a value indicating whether to apply changes to the <see cref="ReportGroup"/>.
        /// </summary>
        public bool ApplyToGroup => HasReportGroup && BreakGroupPromptResponse == BreakGroupPromptResponse.ApplyToGroup;

        /// <summary>
        /// Gets the <see cref="ReportGroupInfo"/> for the location.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="locationInfo">Location info without existing location.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <returns>A <see cref="ReportGroupInfo"/> for the <see cref="Location"/>.</returns>
        public static ReportGroupInfo GetReportGroupInfo(Document document, ILocationInfo locationInfo, ILocationManager locationManager)
        {
            // Blocks the calling thread on the async overload; the ConfigureAwait(false) calls
            // inside keep the continuation off the caller's context.
            return GetReportGroupInfoAsync(document, locationInfo, locationManager).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the <see cref="ReportGroupInfo"/> for the location.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="locationInfo">Location info without existing location.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <returns>A <see cref="ReportGroupInfo"/> for the <see cref="Location"/>.</returns>
        public static async Task<ReportGroupInfo> GetReportGroupInfoAsync(Document document, ILocationInfo locationInfo, ILocationManagerAsync locationManager)
        {
            Throw.IfNull(locationManager, nameof(locationManager));
            // The location is only looked up, never created, so a cell without a stored location
            // yields a null location and therefore the empty info.
            Location location = await locationManager.GetLocationAsync(locationInfo, shouldCreateLocation: false).ConfigureAwait(false);
            return GetReportGroupInfo(document, GetSheet(document, locationInfo), location);
        }

        /// <summary>
        /// Gets the group info using location and sheet IDs.
        /// </summary>
        /// <param name="locationManager">The in-win location manager use to get location.</param>
        /// <param name="bookName">Name of the report book.</param>
        /// <param name="document">The report document.</param>
        /// <param name="sheetId">The sheet identifier.</param>
        /// <param name="locationInfo">Information about the location.</param>
        /// <returns>A report group info.</returns>
        public static ReportGroupInfo GetReportGroupInfo(ILocationManager locationManager, string bookName, Document document, Guid sheetId, ILocationInfo locationInfo)
        {
            return GetReportGroupInfoAsync(locationManager, bookName, document, sheetId, locationInfo).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the group info using location and sheet IDs.
        /// </summary>
        /// <param name="locationManager">The in-win location manager use to get location.</param>
        /// <param name="bookName">Name of the report book.</param>
        /// <param name="document">The report document.</param>
        /// <param name="sheetId">The sheet identifier.</param>
        /// <param name="locationInfo">Information about the location.</param>
        /// <returns>A report group info.</returns>
        public static async Task<ReportGroupInfo> GetReportGroupInfoAsync(ILocationManagerAsync locationManager, string bookName, Document document, Guid sheetId, ILocationInfo locationInfo)
        {
            // An empty sheet ID short-circuits to the shared empty info without touching the
            // location manager.
            if (sheetId == Guid.Empty) return emptyReportGroupInfo;
            Location location = await LocationHelper
                                .GetLocationAsync(locationManager, bookName, sheetId, locationInfo)
                                .ConfigureAwait(false);
            // A null document gives a null sheet, which the private overload turns into the shared
            // empty info.
            Sheet sheet = document == null ? null : await document.GetSheetAsync(sheetId).ConfigureAwait(false);
            return GetReportGroupInfo(document, sheet, location);
        }

        /// <summary>
        /// Gets the report Group info.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="location">The location.</param>
        /// <returns>A <see cref="ReportGroupInfo"/> for the <see cref="Location"/>.</returns>
        public static ReportGroupInfo GetReportGroupInfo(Document document, Location location)
        {
            return GetReportGroupInfo(document, GetSheet(document, location), location);
        }

        /// <summary>
        /// Gets the enumeration of report group information for each given location.
        /// </summary>
        /// <param name="document">Report document containing the locations.</param>
        /// <param name="locations">Locations to fetch.</param>
        /// <returns>
        /// The enumeration of report group information for each location.
        /// </returns>
        public static IEnumerable<ReportGroupInfo> GetReportGroupInfos(Document document, IEnumerable<Location> locations)
        {
            return GetReportGroups(document, locations);
        }

        /// <summary>
        /// Gets the enumeration of report part info for the specified sheet and locations.
        /// </summary>
        /// <param name="document">Report document containing the locations.</param>
        /// <param name="sheetId">The sheet ID of the report parts to get the infos from.</param>
        /// <param name="locations">The selected locations, this function will create report parts if one does not exist.</param>
        /// <param name="onlyFullyContained">
        /// If a <see cref="ReportGroup"/> has a row that is selected but not all the columns of the <see cref="ReportGroup"/> are in the
        /// <paramref name="locations"/>, true means that the group will not be included. If it is selected but not all the columns of the <see cref="ReportGroup"/> are in the
        /// <paramref name="locations"/>, false means it will be included.
        /// </param>
        /// <returns>
        /// A <see cref="ReportGroupInfo"/> that contains the report group info of all the locations.
        /// </returns>
        public static IEnumerable<ReportGroupInfo> GetReportGroupInfos(Document document, Guid sheetId, IEnumerable<Location> locations, bool onlyFullyContained)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (locations == null) throw new ArgumentNullException(nameof(locations));

            ReportDocumentDefinition documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            return GetReportGroupInfosForSheet(document, documentDefinition, sheetId, locations, onlyFullyContained);
        }

        /// <summary>
        /// Gets [all] [partial] report group information for each given locations.
        /// </summary>
        /// <param name="document">Report document containing the locations.</param>
        /// <param name="bookName">Report Book name.</param>
        /// <param name="reportScope">ReportScope.</param>
        /// <param name="locationManager">The location manager to get report locations.</param>
        /// <returns>
        /// The enumeration of report group information for each location.
        /// </returns>
        public static IEnumerable<ReportGroupInfo> GetReportGroupInfos(Document document, string bookName, ReportScope reportScope, ILocationManager locationManager)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (bookName == null)
            {
                throw new ArgumentNullException(nameof(bookName));
            }

            if (reportScope == null)
            {
                throw new ArgumentNullException(nameof(reportScope));
            }

            if (locationManager == null)
            {
                throw new ArgumentNullException(nameof(locationManager));
            }

            IEnumerable<ReportGroupInfo> groupInfos;
            // A partial scope is resolved through selected rows and columns, and only groups whose
            // every part is selected are kept.
            if (reportScope.IsPartialScope)
            {
                // Listed sheet IDs that no longer exist in the document are dropped here instead
                // of failing later.
                IEnumerable<Guid> sheetIds = reportScope.IsAllSheets ? document.Sheets.Select(s => s.Id) : reportScope.SheetIds.Where(s => document.GetSheet(s) != null);
                List<CellAddress> selectedAddresses = new List<CellAddress>();
                if (reportScope.Rows != null)
                {
                    foreach (int rowIndex in reportScope.Rows)
                    {
                        // Each selected row becomes the address in column 0 of that row; each
                        // selected column below becomes row 0 of that column.
                        selectedAddresses.Add(new CellAddress(rowIndex, 0));
                    }
                }

                if (reportScope.Columns != null)
                {
                    foreach (int colIndex in reportScope.Columns)
                    {
                        selectedAddresses.Add(new CellAddress(0, colIndex));
                    }
                }

                // SelectMany is deferred, so locations are fetched from the location manager only
                // when the caller enumerates the result, and again on each enumeration.
                groupInfos = sheetIds.SelectMany(s =>
                {
                    IEnumerable<Location> locations = locationManager.GetLocations(selectedAddresses.Select(a => LocationHelper.GetLocationInfo(bookName, s, a)));
                    return GetReportGroupInfos(document, s, locations, true);
                });
            }
            else if (reportScope.IsAllSheets)
            {
                groupInfos = GetReportGroupInfos(document);
            }
            else
            {
                // Sheets missing from the document are skipped; a sheet list with no matches
                // yields an empty result.
                groupInfos = GetReportGroupInfosForSheets(document, reportScope.SheetIds.Select(si => document.GetSheet(si)).Where(s => s != null));
            }

            return groupInfos;
        }

        /// <summary>
        /// Gets the enumeration of report group information for all report groups in the document.
        /// </summary>
        /// <param name="document">Report document containing the groups.</param>
        /// <returns>
        /// The enumeration of report group information for each group.
        /// </returns>
        public static IEnumerable<ReportGroupInfo> GetReportGroupInfos(Document document)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));

            ReportDocumentDefinition documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            // A document without a report definition, or one with no groups, yields an empty
            // enumeration rather than an exception.
            if (documentDefinition?.HasGroups != true) return Enumerable.Empty<ReportGroupInfo>();

            return GetReportGroupInfosForSheets(document, document.Sheets);
        }

        /// <summary>
        /// Gets the enumeration of report group information for all report groups in the sheets.
        /// </summary>
        /// <param name="document">Report document containing the groups.</param>
        /// <param name="sheets">Report sheets containing the groups.</param>
        /// <returns>
        /// The enumeration of report group information for each group.
        /// </returns>
        public static IEnumerable<ReportGroupInfo> GetReportGroupInfosForSheets(Document document, IEnumerable<Sheet> sheets)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (sheets == null) throw new ArgumentNullException(nameof(sheets));

            ReportDocumentDefinition documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (documentDefinition?.HasGroups != true) return Enumerable.Empty<ReportGroupInfo>();

            List<ReportGroupInfo> groupInfos = new List<ReportGroupInfo>();

            foreach (Sheet sheet in sheets)
            {
                ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                // Sheets without a report definition or without groups contribute nothing; the
                // loop keeps going with the next sheet.
                if (sheetDefinition?.HasGroups != true) continue;

                // Every group on the sheet is listed whether or not any location selects it.
                groupInfos.AddRange(sheetDefinition.Groups.Select((ReportGroup reportGroup) =>
                {
                    return new ReportGroupInfo
                    {
                        Group = reportGroup,
                        Sheet = sheet,
                        SheetDefinition = sheetDefinition,
                        DocumentDefinition = documentDefinition
                    };
                }));
            }

            return groupInfos;
        }

        /// <summary>
        /// Gets the mapping of locations to report group information for each given location.
        /// </summary>
        /// <param name="document">Report document containing the locations.</param>
        /// <param name="locations">Locations to fetch.</param>
        /// <returns>
        /// The mapping of locations to report group information for each location.
        /// </returns>
        public static IDictionary<Location, ReportGroupInfo> GetLocationReportGroupInfos(Document document, IEnumerable<Location> locations)
        {
            return GetReportGroupsByLocation(document, locations);
        }

        /// <summary>
        /// Gets the report group info.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="sheet">The sheet.</param>
        /// <param name="location">The location.</param>
        /// <returns>A <see cref="ReportGroupInfo"/> for the <see cref="Location"/>.</returns>
        private static ReportGroupInfo GetReportGroupInfo(Document document, Sheet sheet, Location location)
        {
            // Any missing input collapses to the shared empty instance, whose HasReportGroup is
            // false.
            if (document == null || sheet == null || location == null) 
                return emptyReportGroupInfo;

            ReportDocumentDefinition documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (documentDefinition?.HasGroups != true) return emptyReportGroupInfo;

            ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            if (sheetDefinition?.HasGroups != true) return emptyReportGroupInfo;

            // GetGroup may return null when the location is in no group; the info then has sheet
            // data but HasReportGroup is false.
            ReportGroupInfo ret = new ReportGroupInfo
            {
                Group = sheetDefinition.GetGroup(location),
                Sheet = sheet,
                SheetDefinition = sheetDefinition,
                DocumentDefinition = documentDefinition
            };

            return ret;
        }

        /// <summary>
        /// Gets the report Group info.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="locations">The locations.</param>
        /// <returns>An enumeration of <see cref="ReportGroupInfo"/> for the <see cref="Location"/>.</returns>
        private static IEnumerable<ReportGroupInfo> GetReportGroups(Document document, IEnumerable<Location> locations)
        {
            ReportDocumentDefinition documentDefinition = document?.GetDefinition<ReportDocumentDefinition>();

            // Null or empty locations, or a document with no groups, give an empty result; a null
            // document does not throw here.
            if (documentDefinition?.HasGroups != true || locations.IsNullOrEmpty())
                return Enumerable.Empty<ReportGroupInfo>();

            List<ReportGroupInfo> groupInfos = new List<ReportGroupInfo>();

            // Locations are bucketed by sheet key, so each sheet definition is read once per call;
            // a null location in the input would throw inside this key selector.
            foreach (var locationsBySheet in locations.GroupBy(l => l.GetSheetInfo().SheetKey))
            {
                groupInfos.AddRange(GetReportGroupInfosForSheet(document, documentDefinition, locationsBySheet.Key, locationsBySheet, false));
            }

            return groupInfos;
        }

        /// <summary>
        /// Gets the enumeration of report part info for the specified sheet and locations.
        /// </summary>
        /// <param name="document">Report document containing the locations.</param>
        /// <param name="documentDefinition">The report document definition.</param>
        /// <param name="sheetKey">Key for the specified report sheet.</param>
        /// <param name="sheetLocations">Selected locations on the sheet.</param>
        /// <param name="onlyFullyContained">
        /// If a <see cref="ReportGroup"/> has a row that is selected but not all the columns of the <see cref="ReportGroup"/> are in the
        /// <paramref name="sheetLocations"/>, true means that the group will not be included. If it is selected but not all the columns of the <see cref="ReportGroup"/> are in the
        /// <paramref name="sheetLocations"/>, false means it will be included.
        /// </param>
        /// <returns>A <see cref="ReportGroupInfo"/> with the information about the group the locations belong in succeess; otherwise, a <see langword="null" />.</returns>
        private static IEnumerable<ReportGroupInfo> GetReportGroupInfosForSheet(Document document, ReportDocumentDefinition documentDefinition, Guid sheetKey, IEnumerable<Location> sheetLocations, bool onlyFullyContained)
        {
            // Bails out before any sheet lookup when nothing is selected on the sheet.
            if (!sheetLocations.Any()) return Enumerable.Empty<ReportGroupInfo>();

            Sheet documentSheet = document.GetSheet(sheetKey);
            ReportSheetDefinition documentSheetDefinition = documentSheet?.GetDefinition<ReportSheetDefinition>();

            if (documentSheetDefinition?.HasGroups != true) return Enumerable.Empty<ReportGroupInfo>();

            List<ReportGroupInfo> groupInfos = new List<ReportGroupInfo>();
            HashSet<Guid> groupIds = new HashSet<Guid>();

            // A set is used so the containment test in GroupIsFullyContained is a hash lookup per
            // part.
            HashSet<Location> selectedLocations = new HashSet<Location>(sheetLocations);

            foreach (Location location in sheetLocations)
            {
                if (location == null) continue;

                ReportGroup group = documentSheetDefinition.GetGroup(location);
                // The group-ID set removes duplicates, so a group reached through several selected
                // cells is returned once, at the position of its first hit.
                if (group == null || !groupIds.Add(group.Id)) continue;

                // With onlyFullyContained, a group is dropped unless every one of its parts'
                // locations was selected; for example, a group with parts in columns 2 and 3 is
                // dropped when only column 2 is selected.
                if (onlyFullyContained && !GroupIsFullyContained(group, selectedLocations)) continue;

                ReportGroupInfo groupInfo = new ReportGroupInfo
                {
                    Group = group,
                    Sheet = documentSheet,
                    SheetDefinition = documentSheetDefinition,
                    DocumentDefinition = documentDefinition
                };

                groupInfos.Add(groupInfo);
            }
            return groupInfos;
        }

        /// <summary>
        /// Determines if this group has every one of its parts selected. The locations that represent the parts must be in the <paramref name="selectedLocations"/> hashset.
        /// </summary>
        /// <param name="group">The group to check.</param>
        /// <param name="selectedLocations">The columns that were selected.</param>
        /// <returns>
        /// True if all the <see cref="ReportPart"/>s in the <see cref="ReportGroup"/> are included in the <paramref name="selectedLocations"/>; otherwise, false meaning at least one column is not in the set.
        /// </returns>
        private static bool GroupIsFullyContained(ReportGroup group, HashSet<Location> selectedLocations)
        {
            // A group with no parts counts as fully contained, since every set is a superset of
            // the empty set.
            return selectedLocations.IsSupersetOf(group.Parts.Select((p) => p.Location));
        }

        /// <summary>
        /// Gets the mapping of locations to report group information for each given location.
        /// </summary>
        /// <param name="document">Report document containing the locations.</param>
        /// <param name="locations">Locations to fetch.</param>
        /// <returns>
        /// The mapping of locations to report group information for each location.
        /// </returns>
        private static Dictionary<Location, ReportGroupInfo> GetReportGroupsByLocation(Document document, IEnumerable<Location> locations)
        {
            Dictionary<Location, ReportGroupInfo> ret = new Dictionary<Location, ReportGroupInfo>();

            if (locations.IsNullOrEmpty()) return ret;

            ReportDocumentDefinition documentDefinition = document?.GetDefinition<ReportDocumentDefinition>();
            if (documentDefinition?.HasGroups != true) return ret;

            foreach (var locationsBySheet in locations.GroupBy(l => l.GetSheetInfo().SheetKey))
            {
                Sheet documentSheet = document.GetSheet(locationsBySheet.Key);
                ReportSheetDefinition documentSheetDefinition = documentSheet?.GetDefinition<ReportSheetDefinition>();
                if (documentSheetDefinition?.HasGroups != true) continue;

                foreach (Location location in locationsBySheet)
                {
                    if (location == null) continue;

                    // Unlike the list overloads, locations outside any group still get an entry,
                    // with a null Group.
                    ReportGroup group = documentSheetDefinition.GetGroup(location);

                    ReportGroupInfo groupInfo = new ReportGroupInfo
                    {
                        Group = group,
                        Sheet = documentSheet,
                        SheetDefinition = documentSheetDefinition,
                        DocumentDefinition = documentDefinition
                    };
                    // The indexer overwrites, so a location given twice keeps a single entry.
                    ret[location] = groupInfo;
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets the workbook sheet.
        /// </summary>
        /// <param name="document">Report document.</param>
        /// <param name="locationInfo">The location info for a location in the sheet.</param>
        /// <returns>The sheet with the ID found in the <see cref="ILocationInfo.CustomData" /> of the <see cref="ILocationInfo" />.</returns>
        private static Sheet GetSheet(Document document, ILocationInfo locationInfo)
        {
            return GetSheet(document, locationInfo.GetSheetInfo());
        }

        /// <summary>
        /// Gets the workbook sheet.
        /// </summary>
        /// <param name="document">Report document.</param>
        /// <param name="location">The location of the row of interest.</param>
        /// <returns>The sheet with the ID found in the <see cref="Location.CustomData" /> of the <see cref="Location" />.</returns>
        private static Sheet GetSheet(Document document, Location location)
        {
            return GetSheet(document, location.GetSheetInfo());
        }

        /// <summary>
        /// Gets the workbook sheet.
        /// </summary>
        /// <param name="document">Report document.</param>
        /// <param name="sheetInfo">The <see cref="SheetInfo" /> about the sheet.</param>
        /// <returns>The sheet with the ID found in the <see cref="SheetInfo" />.</returns>
        private static Sheet GetSheet(Document document, SheetInfo sheetInfo)
        {
            if (document == null) return null;
            // Returns null when the sheet key is not in the document; callers treat that as no
            // group.
            return document.GetSheet(sheetInfo.SheetKey);
        }

        // Creates a single instance of empty report group info.
        private static readonly ReportGroupInfo emptyReportGroupInfo = new ReportGroupInfo();
    }


    /// <summary>
    /// Action Helper class that creates a reportGroupInfo.
    /// </summary>
    public sealed class ReportGroupInputToAction
    {
        /// <summary>
        /// Gets the display name of this action.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets the <see cref="ReportGroupApplyType"/>.
        /// </summary>
        public ReportGroupApplyType GroupApplyType { get; }

        /// <summary>
        /// Gets the first location selected.
        /// </summary>
        public ILocationInfo StartLocation { get; }

        /// <summary>
        /// Gets the total count of entities.
        /// </summary>
        public int TotalCount { get; }

        /// <summary>
        /// Gets the element identities to be removed from the part.
        /// </summary>
        public IEnumerable<EntityIdentityInfo> DisabledElements { get; }

        /// <summary>
        /// Gets the element identities to be added to the part.
        /// </summary>
        public IEnumerable<EntityIdentityInfo> EnabledElements { get; }

        /// <summary>
        /// Parent entity associated with.
        /// </summary>
        public ElvaVio.Reporting.DataAdapter.EntityIdentity ParentElement { get; }

        /// <summary>
        /// Gets a value indicating whether the update will change the positions of elements.
        /// </summary>
        public bool MultipleParents { get; }

        internal ApplyActionInput BaseApplyActionInput { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupInputToAction"/> class.
        /// </summary>
        /// <param name="input">The <see cref="ReportGroupApplyInput"/> to get the info from.</param>
        /// <param name="parentEntity">The parent entity to use for the filter.</param>
        /// <param name="enabledElements">The element identities to be added.</param>
        /// <param name="disabledElements">The element identities to be removed.</param>
        /// <param name="totalCount">The total number of identities supported so far for this table update.</param>
        /// <param name="hasMultipleParents">There are multiple parents that need to be written to.</param>
        /// <param name="baseApplyActionInput">The owning ApplyActionInput.</param>
        public ReportGroupInputToAction(
            ReportGroupApplyInput input, 
            ElvaVio.Reporting.DataAdapter.EntityIdentity parentEntity,
            IEnumerable<EntityIdentityInfo> enabledElements, 
            IEnumerable<EntityIdentityInfo> disabledElements, 
            int totalCount,
            bool hasMultipleParents,
            ApplyActionInput baseApplyActionInput)
        {
            if (input == null) throw new ArgumentNullException(nameof(input));
            DisplayName = input.DisplayName;
            GroupApplyType = input.GroupApplyType;
            // Null when nothing was selected; callers must handle a missing start location.
            StartLocation = input.SelectedLocations.FirstOrDefault();          
            ParentElement = parentEntity;
            EnabledElements = enabledElements;
            DisabledElements = disabledElements;
            TotalCount = totalCount;
            MultipleParents = hasMultipleParents;
            BaseApplyActionInput = baseApplyActionInput ?? throw new ArgumentNullException(nameof(baseApplyActionInput));
            // Marks the owning input as a group sub-action, so constructing this object changes
            // state on the input it is given.
            BaseApplyActionInput.IsReportGroupApplySubAction = true;
        }
    }
}
