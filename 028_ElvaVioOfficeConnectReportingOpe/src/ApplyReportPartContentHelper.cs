/*
 * Static helpers for applying report content to a worksheet. They resolve whether dates are
 * relative by default and pick a report date inside a calendar range. They also write cell values
 * to the grid and bold the cells of grouped elements. The hierarchy helpers check whether target
 * locations overlap the sheet's report hierarchy and, on the user's confirmation, remove it. Each
 * synchronous method blocks on its async counterpart with GetAwaiter().GetResult(), so the logic
 * lives in the async overloads. Both hierarchy helpers pass their resolved locations to
 * DoesLocationIntersectHierarchy and return true to let the caller proceed or false when the user
 * cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    internal static class ApplyReportPartContentHelper
    {
        /// <summary>
        /// This method is for customers who have already run an older version of the report add-in with an implicit blank.
        /// To preserve the implicit blank they should have Dates arguments unchanged. From now on, unless the
        /// document was initialized by a version of the report addin prior to 12.0, dates arguments will be treated
        /// as a parameter by default.
        /// </summary>
        public static bool AreDatesRelativeByDefault(Document document, IReportSettings reportSettings)
        {
            // Each null-conditional step turns a missing document, definition or options object
            // into null, so any gap falls through to the settings value.
            bool? definitionOption = document?.GetDefinition<ReportDocumentDefinition>()?.Options?.AreDatesRelativeByDefault;

            // A stored document option wins even when it is false. For example, option false with
            // setting true returns false. reportSettings is read only when the option is null.
            return definitionOption ?? reportSettings.AreDatesRelativeDefault;
        }

        /// <summary>
        /// Determines a valid report date to use by the current calendar and optionally available report date.
        /// </summary>
        /// <param name="calendarRange">The calendar date range the report date must fall into.</param>
        /// <param name="document">The current document with a potential ReportDate defined for it.</param>
        /// <returns>The valid date for a report to bind to.</returns>
        public static DateTime GetValidReportDate(CalendarDateRange calendarRange, Document document)
        {
            Throw.IfNull(calendarRange, nameof(calendarRange));

            ReportDocumentDefinition documentDefinition = document?.GetDefinition<ReportDocumentDefinition>();
            // With no document, no report definition or no stored ReportDate, today's date is the
            // desired date.
            DateTime desiredDate = documentDefinition?.ReportDate ?? DateTime.Today;

            // The range itself turns the desired date into the date that is returned.
            return calendarRange.GetValidReportDate(desiredDate);
        }

        public static void UpdateGridSurface(
            IWorksheetClient worksheetClient,
            CellValueItemCollection collection)
        {
            // A group count of 0 skips bolding, so the empty element sequence is never read. It is
            // still passed because the full overload rejects null.
            ApplyReportPartContentHelper.UpdateGridSurface(worksheetClient, 0, collection, Enumerable.Empty<ApplyResultInfo>());
        }

        public static async Task UpdateGridSurfaceAsync(
            IWorksheetClient worksheetClient,
            CellValueItemCollection collection)
        {
            // Same defaults as the synchronous overload: no group count and an empty element list,
            // so only cell values are written.
            await UpdateGridSurfaceAsync(worksheetClient, 0, collection, Enumerable.Empty<ApplyResultInfo>()).ConfigureAwait(false);
        }

        public static void UpdateGridSurface(
            int groupElementCount,
            CellValueItemCollection collection,
            IEnumerable<ApplyResultInfo> elements,
            IWorkbookClient workbookClient)
        {
            // Blocks the calling thread until the async overload completes; exceptions from it
            // surface here.
            ApplyReportPartContentHelper.UpdateGridSurfaceAsync(groupElementCount, collection, elements, workbookClient).GetAwaiter().GetResult();
        }

        public static async Task UpdateGridSurfaceAsync(
            int groupElementCount,
            CellValueItemCollection collection,
            IEnumerable<ApplyResultInfo> elements,
            IWorkbookClientAsync workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            // The worksheet is the one active when this runs, so the values go to whatever sheet
            // the user has selected at that moment.
            var worksheetClient = await workbookClient.GetActiveWorksheetClientAsync().ConfigureAwait(false);
            await UpdateGridSurfaceAsync(worksheetClient, groupElementCount, collection, elements).ConfigureAwait(false);
        }

        public static void UpdateGridSurface(
            IWorksheetClient worksheetClient,
            int groupElementCount,
            CellValueItemCollection collection,
            IEnumerable<ApplyResultInfo> elements)
        {
            ApplyReportPartContentHelper.UpdateGridSurfaceAsync(worksheetClient, groupElementCount, collection, elements).GetAwaiter().GetResult();
        }

        public static async Task UpdateGridSurfaceAsync(
            IWorksheetClientAsync worksheetClient,
            int groupElementCount,
            CellValueItemCollection collection,
            IEnumerable<ApplyResultInfo> elements)
        {
            // This runs before the argument checks, so a null or empty collection returns quietly
            // even when elements or worksheetClient is null.
            if (collection == null || collection.Count == 0)
            {
                return;
            }

            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            var presenter = worksheetClient.GridPresenter;
            // Values are written before bolding, so the bold step acts on cells that already hold
            // the new content.
            await presenter.UpdateAsync(collection, false, false).ConfigureAwait(false);

            // The group count only gates bolding. Its size is otherwise unused, and 0 or a
            // negative value skips the step.
            if (groupElementCount > 0)
            {
                // Only elements with a non-empty GroupName are bolded, each at the cell address of
                // its location. The query is lazy, so Any() and BoldCellsAsync each enumerate it.
                var cellsToBold = elements
                    .Where(x => !string.IsNullOrEmpty(x.GroupName))
                    .Select(x => x.Location.GetCellAddress());

                // Skips the presenter call when no grouped element exists.
                if (cellsToBold.Any())
                {
                    await presenter.BoldCellsAsync(cellsToBold).ConfigureAwait(false);
                }
            }
        }

        public static bool ConditionallyPromptAndRemoveHierarchy(
            IWorksheetClient worksheetClient,
            IDialogClient dialogClient,
            IReportHierarchyService reportHierarchyService,
            IEnumerable<ILocationInfo> locationInfo,
            ILocationManager locationManager,
            Document document)
        {
            return ConditionallyPromptAndRemoveHierarchyAsync(worksheetClient, dialogClient, reportHierarchyService, locationInfo, locationManager, document).GetAwaiter().GetResult();
        }

        public static async Task<bool> ConditionallyPromptAndRemoveHierarchyAsync(
            IWorksheetClientAsync worksheetClient,
            IDialogClientAsync dialogClient,
            IReportHierarchyService reportHierarchyService,
            IEnumerable<ILocationInfo> locationInfo,
            ILocationManagerAsync locationManager,
            Document document)
        {
            Throw.IfNull(worksheetClient, nameof(worksheetClient));
            Throw.IfNull(dialogClient, nameof(dialogClient));
            Throw.IfNull(reportHierarchyService, nameof(reportHierarchyService));
            // locationInfo must be non-null and non-empty; document is allowed to be null.
            Throw.IfNullOrEmpty(locationInfo, nameof(locationInfo));
            Throw.IfNull(locationManager, nameof(locationManager));

            bool retVal = true;

            var sheetGuid = await worksheetClient.GetSheetIdAsync().ConfigureAwait(false);
            // A null document leaves sheet and sheetDefinition null, and the null definition is
            // still handed to the intersection rule.
            var sheet = document == null ? null : await document.GetSheetAsync(sheetGuid).ConfigureAwait(false);
            ReportSheetDefinition sheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();

            // All requested locations are resolved in one call, and the same set is both checked
            // and, on confirmation, stripped of hierarchy.
            var targetLocations = await locationManager.GetLocationsAsync(locationInfo).ConfigureAwait(false);

            // Check all the target locations for intersections
            var ruleResult = ApplyReportPartContentHelper.DoesLocationIntersectHierarchy(sheetDefinition, reportHierarchyService, targetLocations);

            // A valid rule result returns true without prompting. Otherwise the rule's error
            // message is shown, and OK removes the hierarchy while Cancel makes the method return
            // false.
            if (!ruleResult.IsValid)
            {
                var dialogInput = await dialogClient.GetOkCancelInputAsync(ruleResult.ErrorMessage).ConfigureAwait(false);

                if (dialogInput)
                {
                    reportHierarchyService.RemoveHierarchy(document, sheet, targetLocations);
                }
                else
                {
                    // Abort further actions
                    retVal = false;
                }
            }

            return retVal;
        }

        public static bool ConditionallyPromptAndRemoveHierarchy(
            IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            IDialogClient dialogClient,
            IReportHierarchyService reportHierarchyService,
            ILocationInfo locationInfo,
            Document document,
            IEnumerable<ReportElementIdentity> identities,
            DataInstance dataInstance)
        {
            return ConditionallyPromptAndRemoveHierarchyAsync(workbookClient, worksheetClient, dialogClient, reportHierarchyService, locationInfo, document, identities, dataInstance).GetAwaiter().GetResult();
        }

        public static async Task<bool> ConditionallyPromptAndRemoveHierarchyAsync(
            IWorkbookClientAsync workbookClient,
            IWorksheetClientAsync worksheetClient,
            IDialogClient dialogClient,
            IReportHierarchyService reportHierarchyService,
            ILocationInfo locationInfo,
            Document document,
            IEnumerable<ReportElementIdentity> identities,
            DataInstance dataInstance)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            Throw.IfNull(worksheetClient, nameof(worksheetClient));
            Throw.IfNull(dialogClient, nameof(dialogClient));
            Throw.IfNull(reportHierarchyService, nameof(reportHierarchyService));
            Throw.IfNull(locationInfo, nameof(locationInfo));
            Throw.IfNull(identities, nameof(identities));
            Throw.IfNull(dataInstance, nameof(dataInstance));

            var sheetGuid = await worksheetClient.GetSheetIdAsync().ConfigureAwait(false);
            // A null document or a sheet id not found in it yields null, and then the method
            // returns true with no check at all.
            var sheet = document?.GetSheet(sheetGuid);

            if (sheet == null)
            {
                return true;
            }

            ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

            var workbookName = await workbookClient.GetNameAsync().ConfigureAwait(false);
            // The target location is built from the workbook name, the sheet id and the single
            // location info.
            var targetLocation = await LocationHelper.GetLocationAsync(workbookClient.LocationManagerAsync, workbookName, sheet.Id, locationInfo).ConfigureAwait(false);

            var ruleResult = DoesLocationIntersectHierarchy(sheetDefinition, reportHierarchyService, new[] { targetLocation });

            if (!ruleResult.IsValid)
            {
                // detect nested element conflicts only when the range is not empty
                var reportPart = sheetDefinition?.GetPart(targetLocation);
                // A null sheet definition or no part at the location gives false. In that case a
                // failed rule result still returns true without a prompt. A part must contain
                // elements matching the identities, searched recursively, before the user is
                // asked.
                var hasAnyReportElement = reportPart?.ContainsElements(dataInstance, identities, ReportElementFilterOptions.Recursive) ?? false;
                if (hasAnyReportElement)
                {
                    // The dialog is called synchronously here, because this overload takes the
                    // non-async dialog client.
                    var dialogInput = dialogClient.GetOkCancelInput(ruleResult.ErrorMessage);
                    if (dialogInput)
                    {
                        // Removal covers only the one target location resolved above.
                        reportHierarchyService.RemoveHierarchy(document, sheet, new[] { targetLocation });
                    }
                    else
                    {
                        // Abort further actions
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Null service or locations throw. A null sheet definition is passed on unchanged to the
        /// rule.
        /// </summary>
        public static RuleResult DoesLocationIntersectHierarchy(
            ReportSheetDefinition reportSheetDefinition,
            IReportHierarchyService reportHierarchyService,
            IEnumerable<Location> locations)
        {
            if (reportHierarchyService == null)
            {
                throw new ArgumentNullException(nameof(reportHierarchyService));
            }

            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            // The rule carries the remove-hierarchy message, which becomes ErrorMessage on an
            // invalid result and is the text the prompt helpers show.
            return new LocationsIntersectHierarchyRule(
                locations,
                reportSheetDefinition,
                reportHierarchyService,
                Reporting.Common.Strings.RemoveHierarchyMessage).IsValid();
        }
    }
}
