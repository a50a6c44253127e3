using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;
using Document = ElvaVio.OfficeConnect.DocumentModel.Document;
using Manager = ElvaVio.OfficeConnect.DocumentModel.Managers.DocumentManager;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Utilities for the Reporting Service's IApplyReportPartContent implementations.
    /// </summary>
    internal static class ApplyReportPartContentHelper
    {
        /// <summary>
        /// A value stored in the document's report options takes precedence; only when the
        /// document, definition or option is missing does the data adapter's default apply.
        /// </summary>
        public static bool AreDatesRelativeByDefault(Document document, int dataAdapterId)
        {
            bool? areDateRelativeByDefault = document?.GetDefinition<ReportDocumentDefinition>()?.Options?.AreDatesRelativeByDefault;

            return areDateRelativeByDefault ?? ElvaVio.Reporting.DataAdapter.DataAdapterDefinitionProvider.Instance.GetReportSettings(dataAdapterId).AreDatesRelativeDefault;
        }

        /// <summary>
        /// Returns the valid report date based on document settings and saved ReportDate.
        /// </summary>
        /// <param name="documentManager">DocumentManager to get the report date info</param>
        /// <param name="dataSession">DataSession that contain a calendar manager to validate the report date</param>
        /// <returns>Valid report date</returns>
        public static DateTime GetValidReportDate(Manager documentManager, DataSession dataSession, ISpreadsheetApplicationClient applicationClient)
        {
            if (documentManager == null)
            {
                throw new ArgumentNullException(nameof(documentManager));
            }

            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            if (applicationClient == null)
            {
                throw new ArgumentNullException(nameof(applicationClient));
            }

            // The date is read from the workbook active now, which may differ from the one a
            // caller holds.
            ReportDocumentDefinition definition = documentManager.GetReportDocumentDefinition(applicationClient.GetActiveWorkbookClient());
            // With no definition or no saved date, today is used, and the calendar manager then
            // maps that date to a valid report date.
            DateTime reportDate = definition?.ReportDate ?? DateTime.Today;

            return dataSession.CalendarManager.GetValidReportDate(reportDate);
        }

        /// <summary>
        /// Updates the row height and column width from the collection and performs autofit.
        /// </summary>
        /// <param name="worksheetClient">IWorksheetClient object for presentation</param>
        /// <param name="collection">Collection with cell values and info.</param>
        public static void UpdateGridSurface(IWorksheetClient worksheetClient, CellValueItemCollection collection)
        {
            UpdateGridSurface(worksheetClient, 0, collection, Enumerable.Empty<ApplyResultInfo>());
        }

        /// <summary>
        /// Updates the row height and column width from the collection and performs autofit.
        /// </summary>
        /// <param name="groupElementCount">Total count of applied elements grouped by group column</param>
        /// <param name="collection">Collection with cell values and info.</param>
        /// <param name="elements">Element multi-tag by identity with location information</param>
        /// <param name="workbookClient">IWorkbookClient whose active worksheet is updated</param>
        public static void UpdateGridSurface(int groupElementCount, CellValueItemCollection collection, IEnumerable<ApplyResultInfo> elements, IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            UpdateGridSurface(workbookClient.GetActiveWorksheetClient(), groupElementCount, collection, elements);
        }

        /// <summary>
        /// Updates the row height and column width from the collection and performs autofit.
        /// </summary>
        /// <param name="worksheetClient">IWorksheetClient object for presentation</param>
        /// <param name="groupElementCount">Total count of applied elements grouped by group column</param>
        /// <param name="collection">Collection with cell values and info.</param>
        /// <param name="elements">Element multi-tag by identity with location information</param>
        public static void UpdateGridSurface(IWorksheetClient worksheetClient, int groupElementCount, CellValueItemCollection collection, IEnumerable<ApplyResultInfo> elements)
        {
            // An empty or null collection is a no-op, checked before the argument checks, so null
            // elements or a null worksheet are tolerated in that case.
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

            IGridPresenter gridPresenter = worksheetClient.GridPresenter;

            // The grid is updated before bolding so the group cells are formatted on the refreshed
            // layout.
            gridPresenter.Update(collection, false);

            // Bolding happens only when groups were applied; a zero or negative count skips it
            // even when elements carry group names.
            if (groupElementCount > 0)
            {
                // Only elements with a non-empty group name are bolded; the query is deferred and
                // evaluated by Any and again by BoldCells.
                var groupedCells = elements.Where(x => !string.IsNullOrEmpty(x.GroupName)).Select(x => LocationHelper.GetCellAddress(x.Location));

                if (groupedCells.Any())
                {
                    gridPresenter.BoldCells(groupedCells);
                }
            }
        }

        /// <summary>
        /// Prompts a dialog when an apply operation causes a hierarchy to be removed. The dialog requires a user to decide to move forward with the removal or cancel the operation completely.
        /// </summary>
        /// <param name="worksheetClient">instance of IWorksheetClient client</param>
        /// <param name="dialogClient">instance of IDialogClient client</param>
        /// <param name="reportHierarchyService">instance of IReportHierarchyService</param>
        /// <param name="locations">location where apply operation will be performed</param>
        /// <param name="locationManager">location manager for calculating intersect location</param>
        /// <param name="document">document containing report sheet definition for hierarchy intersection</param>
        /// <returns>true if the operation should continue; otherwise, false</returns>
        public static bool ConditionallyPromptAndRemoveHierarchy(
            IWorksheetClient worksheetClient,
            IDialogClient dialogClient,
            IReportHierarchyService reportHierarchyService,
            IEnumerable<ILocationInfo> locations,
            ElvaVio.OfficeConnect.Locations.ILocationManager locationManager,
            Document document)
        {
            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            if (dialogClient == null)
            {
                throw new ArgumentNullException(nameof(dialogClient));
            }

            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            if (reportHierarchyService == null)
            {
                throw new ArgumentNullException(nameof(reportHierarchyService));
            }

            // Defaults to continuing, so a location with no hierarchy conflict proceeds without a
            // prompt.
            bool continueOperation = true;
            Guid sheetId = worksheetClient.GetSheetId();
            // With a null document, sheet and definition are null and the intersect rule is still
            // run with a null definition.
            Sheet sheet = document?.GetSheet(sheetId);
            ReportSheetDefinition definition = sheet?.GetDefinition<ReportSheetDefinition>();
            RuleResult ruleResult = DoesLocationInsersectHierarchy(definition, reportHierarchyService, locations, locationManager);

            // An invalid result means the locations intersect a hierarchy; its message is shown as
            // the prompt text.
            if (!ruleResult.IsValid)
            {
                bool userActionOk = dialogClient.GetOkCancelInput(ruleResult.ErrorMessage);

                if (userActionOk)
                {
                    // Confirming removes the hierarchy immediately, before the caller's apply
                    // runs, so a later failure does not restore it.
                    reportHierarchyService.RemoveHierarchy(document, sheet, locations);
                }
                else
                {
                    continueOperation = false;
                }
            }

            return continueOperation;
        }

        /// <summary>
        /// Prompts a dialog when an apply operation causes a hierarchy to be removed. The dialog requires a user to decide to move forward with the removal or cancel the operation completely.
        /// </summary>
        /// <param name="workbookClient">instance of IWorkbookClient client</param>
        /// <param name="worksheetClient">instance of IWorksheetClient client</param>
        /// <param name="dialogClient">instance of IDialogClient client</param>
        /// <param name="reportHierarchyService">instance of IReportHierarchyService</param>
        /// <param name="locationInfo">location where apply operation will be performed</param>
        /// <param name="document">document containing report sheet definition for hierarchy intersection</param>
        /// <param name="identities">Identities of chart elements that would be applied.</param>
        /// <param name="dataInstance">Data Instance to use in identifying the chart elements that would be applied.</param>
        /// <returns>true if the operation should continue; otherwise, false</returns>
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
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            if (dialogClient == null)
            {
                throw new ArgumentNullException(nameof(dialogClient));
            }

            if (locationInfo == null)
            {
                throw new ArgumentNullException(nameof(locationInfo));
            }

            if (reportHierarchyService == null)
            {
                throw new ArgumentNullException(nameof(reportHierarchyService));
            }

            if (identities == null)
            {
                throw new ArgumentNullException(nameof(identities));
            }

            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            bool continueOperation = true;
            Guid sheetId = worksheetClient.GetSheetId();
            Sheet sheet = document?.GetSheet(sheetId);
            ReportSheetDefinition definition = sheet?.GetDefinition<ReportSheetDefinition>();
            // The single location is wrapped in an array to reuse the same intersect rule as the
            // multi-location overload.
            RuleResult ruleResult = DoesLocationInsersectHierarchy(definition, reportHierarchyService, new ILocationInfo[] { locationInfo }, workbookClient.LocationManager);
            if (!ruleResult.IsValid)
            {
                // validate that the row/header actually intersects a leaf element that we would be applying
                if (sheet == null)
                {
                    // Without a sheet the leaf check cannot be made, so the operation continues
                    // without prompting or removing anything.
                    return true;
                }

                // The location is resolved against the workbook's full name and the sheet's id to
                // look up the part it belongs to.
                var location = LocationHelper.GetLocation(workbookClient.LocationManager, workbookClient.FullName, sheet.Id, locationInfo);

                // The user is prompted only if the intersected part contains a leaf element among
                // the identities being applied; intersecting other elements proceeds silently.
                if (definition?.GetPart(location)?.ContainsElements(dataInstance, identities, ReportElementFilterOptions.LeafOnly) == true)
                {
                    bool userActionOk = dialogClient.GetOkCancelInput(ruleResult.ErrorMessage);
                    if (userActionOk)
                    {
                        reportHierarchyService.RemoveHierarchy(document, sheet, new[] { locationInfo });
                    }
                    else
                    {
                        continueOperation = false;
                    }
                }
            }

            return continueOperation;
        }

        /// <summary>
        /// Calculates if a hierarchy intersects the provided location and return rule result based on intersection.
        /// </summary>
        /// <param name="reportSheetDefinition">report sheet definition</param>
        /// <param name="reportHierarchyService">instance of IReportHierarchyService</param>
        /// <param name="locations">location where apply operation will be performed</param>
        /// <param name="locationManager">location manager for calculating location intersect</param>
        /// <returns>rule result from calculating intersect</returns>
        public static RuleResult DoesLocationInsersectHierarchy(ReportSheetDefinition reportSheetDefinition, IReportHierarchyService reportHierarchyService, IEnumerable<ILocationInfo> locations, ElvaVio.OfficeConnect.Locations.ILocationManager locationManager)
        {
            if (reportHierarchyService == null)
            {
                throw new ArgumentNullException(nameof(reportHierarchyService));
            }

            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            if (locationManager == null)
            {
                throw new ArgumentNullException(nameof(locationManager));
            }

            // The rule reports invalid with the remove-hierarchy message when the locations
            // intersect a hierarchy; a null sheet definition is passed through as is.
            LocationsIntersectHierarchyRule locationsIntersectHierarchyRule = new LocationsIntersectHierarchyRule(
                locations,
                locationManager,
                reportSheetDefinition,
                reportHierarchyService,
                Strings.RemoveHierarchyMessage);

            return locationsIntersectHierarchyRule.IsValid();
        }
    }
}
