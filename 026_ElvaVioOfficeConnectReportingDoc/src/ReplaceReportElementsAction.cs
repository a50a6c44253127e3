/*
 * Replaces report element identities in report parts with new ones and records an outcome per
 * part. Either public constructor fills reportPartsBySheet, a list of sheets each paired with
 * location and part pairs: one takes a single sheet and its parts, the other groups arbitrary
 * locations by sheet key and looks up the parts. ExecuteInternal walks those pairs and calls
 * Replace on each part whose elements match the existing identities by name. It records a result
 * for each part it replaces or holds back because the part sits in a hierarchy, and raises a
 * sheet-changed event once a replacement reports changed hierarchies. The action cannot be
 * reverted.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class ReplaceReportElementsAction : ReversibleAction
    {
        private readonly DataInstance dataInstance;
        private readonly IEnumerable<ReportElementIdentity> existingIdentities;
        private readonly IEnumerable<ReportElementIdentity> newIdentities;
        private readonly DocumentManager documentManager;
        private readonly Document document;
        private readonly ILocationManager locationManager;
        /// <summary>
        /// Sheets paired with the location and part to process on each; this is empty when no
        /// usable parts were given, which makes ExecuteInternal return Canceled.
        /// </summary>
        private readonly IEnumerable<KeyValuePair<Sheet, IEnumerable<KeyValuePair<Location, ReportPart>>>> reportPartsBySheet;
        /// <summary>
        /// Filled only by ExecuteInternal, in processing order; ReplaceResults exposes this same
        /// list, so it is empty before execution.
        /// </summary>
        private readonly List<ReportPartReplaceResult> reportPartReplaceResults = new List<ReportPartReplaceResult>();

        public IEnumerable<ReportPartReplaceResult> ReplaceResults
        {
            get { return reportPartReplaceResults; }
        }

        /// <summary>
        /// Shared validation for both public constructors. A null or empty identity collection
        /// throws ArgumentNullException in both cases, since IsNullOrEmpty folds the two cases
        /// together.
        /// </summary>
        private ReplaceReportElementsAction(
            DocumentManager documentManager,
            Document document,
            DataInstance dataInstance,
            IEnumerable<ReportElementIdentity> existingIdentities,
            IEnumerable<ReportElementIdentity> newIdentities,
            ILocationManager locationManager)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.existingIdentities = existingIdentities.IsNullOrEmpty() ? throw new ArgumentNullException(nameof(existingIdentities)) : existingIdentities;
            this.newIdentities = newIdentities.IsNullOrEmpty() ? throw new ArgumentNullException(nameof(newIdentities)) : newIdentities;
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
        }

        /// <param name="sheet">The <see cref="Sheet" /> we are operating on. This is the sheet to become dirty.</param>
        /// <param name="reportParts">
        /// An initial collection of <see cref="ReportPart" /> objects. These will potentially contain
        /// <see cref="ReportElementIdentity" /> elements from <paramref name="existingIdentities" /> which they will Replace
        /// with the corresponding <paramref name="newIdentities" /> elements.
        /// </param>
        public ReplaceReportElementsAction(
            string workbookName,
            DocumentManager documentManager,
            Document document,
            Sheet sheet,
            IEnumerable<ReportPart> reportParts,
            DataInstance dataInstance,
            IEnumerable<ReportElementIdentity> existingIdentities,
            IEnumerable<ReportElementIdentity> newIdentities,
            ILocationManager locationManager)
            : this(
                 documentManager,
                 document,
                 dataInstance,
                 existingIdentities,
                 newIdentities,
                 locationManager)
        {
            if (string.IsNullOrWhiteSpace(workbookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(workbookName));
            }

            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            if (reportParts.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(reportParts));
            }

            // When every entry is null there is nothing to replace; the empty collection makes
            // ExecuteInternal return Canceled instead of Success.
            if (!reportParts.Any(rp => rp != null))
            {
                this.reportPartsBySheet = Enumerable.Empty<KeyValuePair<Sheet, IEnumerable<KeyValuePair<Location, ReportPart>>>>();
                return;
            }

            // Select is deferred, so each part's Location is derived through LocationHelper from
            // the workbook name, the sheet id and the part's own location info only when the pairs
            // are enumerated during execution, not here.
            this.reportPartsBySheet = new List<KeyValuePair<Sheet, IEnumerable<KeyValuePair<Location, ReportPart>>>>
            {
                new KeyValuePair<Sheet, IEnumerable<KeyValuePair<Location, ReportPart>>>(
                    sheet,
                    reportParts.Select(rp => new KeyValuePair<Location, ReportPart>(LocationHelper.GetLocation(locationManager, workbookName, sheet.Id, rp.Location.LocationInfo), rp)))
            };
        }

        /// <param name="locations">
        /// The collection of locations of <see cref="ReportPart" />.
        /// </param>
        public ReplaceReportElementsAction(
            DocumentManager documentManager,
            Document document,
            IEnumerable<Location> locations,
            DataInstance dataInstance,
            IEnumerable<ReportElementIdentity> existingIdentities,
            IEnumerable<ReportElementIdentity> newIdentities,
            ILocationManager locationManager)
            : this(
                  documentManager,
                  document,
                  dataInstance,
                  existingIdentities,
                  newIdentities,
                  locationManager)
        {
            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            // Locations on a missing sheet, on a sheet without a report definition, or without a
            // part are dropped, so the result can be empty or hold sheets with no parts.
            this.reportPartsBySheet = GetReportPartsAtLocations(locations);
        }

        protected override ActionResult ExecuteInternal()
        {
            // Canceled is returned before any timing event is logged, so this path logs neither a
            // started nor a completed event.
            if (this.reportPartsBySheet.IsNullOrEmpty())
            {
                return ActionResult.Canceled;
            }

            TimingEventSource.Log.EventStarted(EventType.ReplaceReportElements, string.Empty);

            var reportPartLocations = new List<Location>();
            // hierarchiesChanged and reportPartLocations are declared outside the sheet loop and
            // never reset. Once one replacement reports HierarchiesChanged, the event below fires
            // for that sheet and for every later sheet, each time with all locations replaced so
            // far.
            bool hierarchiesChanged = false;
            foreach (KeyValuePair<Sheet, IEnumerable<KeyValuePair<Location, ReportPart>>> kvp in this.reportPartsBySheet)
            {
                var sheet = kvp.Key;
                var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                var isHierarchical = reportSheetDefinition.HasHierarchies;
                var reportParts = kvp.Value;
                if (!reportParts.IsNullOrEmpty())
                {
                    foreach (var locationAndReportPart in reportParts)
                    {
                        // Parts that belong to a hierarchy on a hierarchical sheet are never
                        // replaced: a matching one gets a None result and is skipped, and a
                        // non-matching one also fails the check below. Example: on a sheet with
                        // hierarchies, a part inside one that contains an existing identity by
                        // name yields ReplaceResult.None for its location.
                        if (isHierarchical && reportSheetDefinition.IsPartInHierarchy(locationAndReportPart.Key))
                        {
                            if (locationAndReportPart.Value?.ContainsElements(this.dataInstance, this.existingIdentities, ReportElementFilterOptions.Name) == true)
                            {
                                this.reportPartReplaceResults.Add(new ReportPartReplaceResult(ReplaceResult.None, locationAndReportPart.Key));
                                continue;
                            }
                        }

                        // Comparing the null-conditional result with true treats a null part as
                        // not matching, so it is skipped with no result recorded; matching is by
                        // element name only.
                        if (locationAndReportPart.Value?.ContainsElements(this.dataInstance, this.existingIdentities, ReportElementFilterOptions.Name) == true)
                        {
                            // Replace swaps existingIdentities for newIdentities in the part. Its
                            // result is recorded per location, and only replaced locations go into
                            // reportPartLocations for the event.
                            ReplaceResult result = locationAndReportPart.Value.Replace(this.dataInstance, this.existingIdentities, this.newIdentities);
                            if (!hierarchiesChanged &&
                                result == ReplaceResult.HierarchiesChanged)
                            {
                                hierarchiesChanged = true;
                            }

                            this.reportPartReplaceResults.Add(new ReportPartReplaceResult(result, locationAndReportPart.Key));
                            reportPartLocations.Add(locationAndReportPart.Key);
                        }
                    }
                }

                // The event is keyed on the current sheet and uses ReportDefinitionChangeType.Any
                // with the collected locations.
                if (hierarchiesChanged)
                {
                    this.documentManager.OnSheetChanged(
                        this,
                        new ReportDefinitionChangedEventArgs(
                            kvp.Key,
                            this.document,
                            ReportDefinitionChangeType.Any,
                            reportPartLocations));
                }
            }

            TimingEventSource.Log.EventCompleted(EventType.ReplaceReportElements, string.Empty);
            return ActionResult.Success;
        }

        /// <summary>
        /// No undo is provided: reverting this action always throws NotSupportedException.
        /// </summary>
        protected override ActionResult RevertInternal()
        {
            throw new NotSupportedException();
        }

        private List<KeyValuePair<Sheet, IEnumerable<KeyValuePair<Location, ReportPart>>>> GetReportPartsAtLocations(IEnumerable<Location> locations)
        {
            var reportPartsBySheet = new List<KeyValuePair<Sheet, IEnumerable<KeyValuePair<Location, ReportPart>>>>();

            // Locations are grouped by the sheet key from their location info, so each sheet is
            // looked up and its report definition fetched once per group.
            foreach (var groupedLocation in locations.GroupBy(l => LocationHelper.GetSheetInfo(l.LocationInfo).SheetKey))
            {
                var sheet = this.document.GetSheet(groupedLocation.Key);
                ReportSheetDefinition reportSheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();
                if (reportSheetDefinition == null)
                {
                    continue;
                }

                var reportParts = new List<KeyValuePair<Location, ReportPart>>();
                foreach (Location location in groupedLocation)
                {
                    ReportPart reportPart = reportSheetDefinition.GetPart(location);
                    if (reportPart == null)
                    {
                        continue;
                    }

                    reportParts.Add(new KeyValuePair<Location, ReportPart>(location, reportPart));
                }

                // A sheet is added even when none of its locations had a part; ExecuteInternal
                // skips such empty lists.
                reportPartsBySheet.Add(new KeyValuePair<Sheet, IEnumerable<KeyValuePair<Location, ReportPart>>>(sheet, reportParts));
            }

            return reportPartsBySheet;
        }
    }
}
