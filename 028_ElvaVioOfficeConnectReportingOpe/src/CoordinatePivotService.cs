/*
 * Builds a new pivoted report sheet from the element criteria of the single selected cell on a
 * reporting sheet. GetElementsToViewBy turns that cell's criteria into element info, and
 * GetElementsToPivotOn drops account and filter-only elements from it; CanPivotCoordinate reports
 * whether any remain. PivotCoordinate repeats that work, checks that every required element type
 * set is covered, and asks the user for a row element and column type. It then sorts the elements
 * into column, row and filter-only lists. AddReport creates and names a new sheet, runs the pivot
 * action on it, writes descriptions for the new locations and refreshes the active sheet.
 */
namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using System.Collections.Generic;
    using System.Linq;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions.ActionInputs;
    using ElvaVio.OfficeConnect.Reporting.Operations.Properties;
    using ElvaVio.OfficeConnect.Reporting.Services.Common;
    using ElvaVio.Reporting.DataAdapter;

    using ActionResult = ElvaVio.OfficeConnect.Common.ActionResult;
    using CellAddress = ElvaVio.OfficeConnect.Common.CellAddress;

    public class CoordinatePivotService : ICoordinatePivotService
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IRefreshRunner refreshRunner;
        private readonly IWorkbookClient workbookClient;
        /// <summary>
        /// Read once in the constructor, while AddReport and GetElementsToViewBy read the manager
        /// again from applicationSession.
        /// </summary>
        private readonly DocumentManager documentManager;
        private readonly ApplicationSession applicationSession;
        /// <summary>
        /// Looked up once by the workbook identity, so every later call works on the data of the
        /// workbook that was active when the service was built.
        /// </summary>
        private readonly DataSession dataSession;

        public CoordinatePivotService(ISpreadsheetApplicationClient applicationClient, ApplicationSession applicationSession, IRefreshRunner refreshRunner)
        {
            this.applicationClient = applicationClient ?? throw new System.ArgumentNullException(nameof(applicationClient));
            // The active workbook is captured here and never re-read, so the service stays tied to
            // it even if the user switches workbooks.
            this.workbookClient = applicationClient.GetActiveWorkbookClient() ?? throw new System.ArgumentException("Unable to get workbook client", nameof(applicationClient));
            this.applicationSession = applicationSession ?? throw new System.ArgumentNullException(nameof(applicationSession));
            this.documentManager = this.applicationSession.DocumentManager ?? throw new System.ArgumentException("Unable to get document manager from the session", nameof(applicationSession));
            this.refreshRunner = refreshRunner ?? throw new System.ArgumentNullException(nameof(refreshRunner));

            this.dataSession = this.applicationSession.GetDataSession(this.workbookClient.Identity);
        }

        /// <summary>
        /// Returns silently when there is nothing to pivot, no element result, or the dialog gives
        /// no selection; only missing required elements produce a message.
        /// </summary>
        public void PivotCoordinate()
        {
            IEnumerable<ElementInfo> elementsToViewBy = this.GetElementsToViewBy();
            IEnumerable<ElementInfo> elementsToPivotOn = this.GetElementsToPivotOn(elementsToViewBy);
            if (elementsToPivotOn.IsNullOrEmpty())
            {
                return;
            }

            // Fetched again here, separately from the fetch inside GetElementsToPivotOn, and this
            // result is the one passed to the dialog.
            ReportElementResult elementResult = dataSession.GetElements(GetElementsOption.IncludeRequirements);
            if (elementResult == null)
            {
                return;
            }

            // Uses the types of every view-by element, including the account element that was
            // excluded from the pivot candidates.
            if (!DoRequiredElementsExist(elementResult, elementsToViewBy.Select(i => i.Id.ElementType)))
            {
                applicationClient.DialogClient.ShowMessage(Strings.ViewByRequiredElementsErrorMessage);
                return;
            }

            CoordinatePivotUserSelection userSelection = applicationClient.CoordinatePivotClient.ShowDialog(elementsToPivotOn, new ReportElementResultProvider(elementResult).ReportElementAccess);
            if (userSelection == null)
            {
                return;
            }

            // The split uses the full view-by list rather than the pivot candidates, so account
            // elements are included in it.
            this.AddReport(GetCoordinatePivotSelectionResult(elementsToViewBy, userSelection));
        }

        /// <summary>
        /// Does the same cell and criteria lookups as PivotCoordinate, without the dialog; true
        /// only when at least one non-account, non-filter-only element exists.
        /// </summary>
        public bool CanPivotCoordinate()
        {
            IEnumerable<ElementInfo> elementsToViewBy = this.GetElementsToViewBy();
            IEnumerable<ElementInfo> elementsToPivotOn = this.GetElementsToPivotOn(elementsToViewBy);
            return elementsToPivotOn.Any();
        }

        private IEnumerable<ElementInfo> GetElementsToPivotOn(IEnumerable<ElementInfo> allElements)
        {
            ReportElementResult elementResult = dataSession.GetElements(GetElementsOption.IncludeRequirements);
            if (elementResult == null)
            {
                return Enumerable.Empty<ElementInfo>();
            }

            // A null input gives a null result, which PivotCoordinate's IsNullOrEmpty check treats
            // as nothing to pivot.
            IEnumerable<ElementInfo> elementsToPivotOn = allElements?.Where(i => i.Id.ElementType.KnownElementType != KnownElementType.Account
                                                        && !elementResult.IsFilterOnlyElement(i.Id));
            return elementsToPivotOn;
        }

        /// <summary>
        /// Example: elements Account A, Department D1, Project P1 and Period X, with row element D1
        /// and column type Project. A is held back, D1 is skipped, P1 goes to columns and X to
        /// filter-only. Because the row type is not Datasource, A then joins columns, giving
        /// columns [P1, A], rows [] and filter-only [X].
        /// </summary>
        private static CoordinatePivotSelectionResult GetCoordinatePivotSelectionResult(IEnumerable<ElementInfo> elements, CoordinatePivotUserSelection userSelection)
        {
            List<ReportElementIdentity> columnElements = new List<ReportElementIdentity>();
            List<ReportElementIdentity> filterOnlyElements = new List<ReportElementIdentity>();
            List<ReportElementIdentity> rowElements = new List<ReportElementIdentity>();

            ElementInfo regularAccountElement = null;
            foreach (ElementInfo element in elements)
            {
                // If several account elements are present, only the last one seen is kept and
                // placed.
                if (element.Id.ElementType.KnownElementType == KnownElementType.Account)
                {
                    regularAccountElement = element;
                    continue;
                }

                // The chosen row element itself is left out of every list; other elements of the
                // same type are still placed in rows.
                if (element.Id == userSelection.RowElement)
                {
                    continue;
                }

                // This is checked before the row type, so if the column type equals the row
                // element's type, matching elements go to columns.
                if (element.Id.ElementType == userSelection.ColumnElementType)
                {
                    columnElements.Add(element.Id);
                }
                else if (element.Id.ElementType == userSelection.RowElement.ElementType)
                {
                    rowElements.Add(element.Id);
                }
                else
                {
                    filterOnlyElements.Add(element.Id);
                }
            }

            // Add the regular account element based on userselection.RowElement.ElementType
            if (regularAccountElement != null)
            {
                if (userSelection.RowElement.ElementType.KnownElementType == KnownElementType.Datasource)
                {
                    rowElements.Add(regularAccountElement.Id);
                }
                else
                {
                    columnElements.Add(regularAccountElement.Id);
                }
            }

            return new CoordinatePivotSelectionResult(userSelection, columnElements, filterOnlyElements, rowElements);
        }

        /// <summary>
        /// Runs only after the user has confirmed a selection, because it creates a sheet and
        /// writes to the workbook.
        /// </summary>
        private void AddReport(CoordinatePivotSelectionResult coordinatePivotSelectionResult)
        {
            string sheetNameToCopy = this.workbookClient.GetActiveWorksheetClient().SheetName;
            // The name is generated before the sheet is created, and the new sheet is renamed to
            // it afterwards.
            string newSheetName = this.GenerateSheetName(sheetNameToCopy);
            string newSheetId = this.workbookClient.CreateNonReportingSheet(sheetNameToCopy);
            IWorksheetClient newWorksheetClient = this.workbookClient.GetWorksheetClient(newSheetId);
            newWorksheetClient.SheetName = newSheetName;

            Document document = this.applicationSession.DocumentManager.GetDocument(this.workbookClient.GetDocumentId());

            CoordinatePivotActionInput coordinatePivotActionInput = new CoordinatePivotActionInput(this.applicationClient.ApplicationSettings, this.workbookClient, newWorksheetClient, this.dataSession, this.documentManager, document, newSheetName, coordinatePivotSelectionResult);
            CoordinatePivotAction coordinatePivotAction = new CoordinatePivotAction(coordinatePivotActionInput);
            // On any result other than Success, the failure is only logged verbosely and no
            // descriptions are written and no refresh runs.
            ActionResult result = coordinatePivotAction.Execute();

            if (result != ActionResult.Success)
            {
                Logger.WriteVerbose("CoordinatePivotAction execution failed.");
                return;
            }

            System.DateTime reportDate = document.GetDefinition<ReportDocumentDefinition>().ReportDate;
            ContentService contentService = new ContentService(this.dataSession, document);
            // Descriptions are built only for the locations the pivot action reports as newly
            // created.
            CellValueItemCollection descriptionCellValueItemCollection = contentService.GetDescription(coordinatePivotAction.NewLocations);

            // Both the grid update and the focus change run inside one call that turns screen
            // updates off.
            this.applicationClient.ExecuteWithoutScreenUpdates(() =>
            {
                IGridPresenter gridPresenter = newWorksheetClient.GridPresenter;
                gridPresenter.Update(descriptionCellValueItemCollection, false);
                newWorksheetClient.Focus();
            });

            refreshRunner.RefreshActiveSheet(workbookClient);
        }

        /// <summary>
        /// Returns an empty sequence, not null, from every early exit: a non-reporting workbook or
        /// sheet, no document, no single selected cell, a formula cell, unsuitable cell properties,
        /// or no element result.
        /// </summary>
        private IEnumerable<ElementInfo> GetElementsToViewBy()
        {
            var emptyEnumerable = Enumerable.Empty<ElementInfo>();

            // Comparing with true means a null workbook client is treated the same as a
            // non-reporting workbook.
            if (this.workbookClient?.IsReportingWorkbook != true)
            {
                return emptyEnumerable;
            }

            IWorksheetClient worksheetClient = this.workbookClient.GetActiveWorksheetClient();
            if (worksheetClient?.IsReportingSheet != true)
            {
                return emptyEnumerable;
            }

            Document document = this.applicationSession.DocumentManager.GetDocument(this.workbookClient.GetDocumentId());
            if (document == null)
            {
                return emptyEnumerable;
            }

            ILocationInfo selectionLocationInfo = GetSelectedCellLocation();

            // Bail out if selected element is null OR
            // selected cell is a formula cell as context menu is not applicable for this cell
            if (selectionLocationInfo == null || worksheetClient.HasFormula(LocationHelper.GetCellAddress(selectionLocationInfo)))
            {
                return emptyEnumerable;
            }

            string workbookFullName = this.workbookClient.FullName;
            Sheet sheet = document.GetSheet(worksheetClient.GetSheetId());
            CellAddress position = LocationHelper.GetCellAddress(selectionLocationInfo);

            // The report context includes the provider's defaults plus any restricted root
            // elements; either set falls back to empty when missing.
            ReportElementResultProvider reportElementResultProvider = new ReportElementResultProvider(this.dataSession);
            IEnumerable<ReportElementIdentity> defaultsToInclude = reportElementResultProvider.Defaults?.Select(d => d.Id) ?? Enumerable.Empty<ReportElementIdentity>();
            IEnumerable<ReportElementIdentity> rootElementsToInclude = reportElementResultProvider.RestrictedRootElements.IsNullOrEmpty() ? Enumerable.Empty<ReportElementIdentity>() : reportElementResultProvider.RestrictedRootElements.Select(e => e.Id);
            ReportContext reportContext = new ReportContext(this.dataSession.DataInstance, reportElementResultProvider, defaultsToInclude.Concat(rootElementsToInclude), reportElementResultProvider.HierarchyResult);

            CriteriaProvider criteriaProvider = new CriteriaProvider(workbookFullName, document.GetDefinition<ReportDocumentDefinition>(), this.workbookClient.LocationManager, this.dataSession.CalendarManager, reportContext);
            CombinedProperties cellProperties = criteriaProvider.GetCellProperties(sheet, position.Row, position.Column);

            // The cell qualifies only if it has criteria and no label, and not when it has only
            // single-coordinate properties without its own cell properties.
            if (cellProperties?.Properties == null
                || !cellProperties.Properties.HasCriteria
                || cellProperties.Properties.Label != null
                || (cellProperties.CellProperties == null && cellProperties.HasSingleCoordinateProperties))
            {
                return emptyEnumerable;
            }

            ReportElementResult reportElementResult = this.dataSession.GetElements(GetElementsOption.IncludeRequirements);
            if (reportElementResult == null)
            {
                return emptyEnumerable;
            }

            // These identities come from the cell's own criteria, so the candidates are the
            // elements that define the selected value.
            IEnumerable<ReportElementIdentity> elementIdentities = cellProperties.Properties.Criteria.GetElementIdentities(this.dataSession.DataInstance);

            // The report date comes from the document manager's valid-date lookup for this
            // session, not from the document definition.
            ElementInfoHelper elementInfoHelper = new ElementInfoHelper(
                this.dataSession,
                reportElementResultProvider,
                this.applicationSession.DocumentManager.GetValidReportDate(this.dataSession, this.applicationClient));
            // All elements are included and no contra indicator is shown. No group element is
            // given.
            IEnumerable<ElementInfo> elements = elementInfoHelper.GetReportElementsInfo(
                elementIdentities,
                false,
                groupElement: null,
                includeAllElements: true,
                shouldShowContraIndicator: false);

            return elements;
        }

        /// <summary>
        /// Every required set must share at least one type with the given types. Example: sets
        /// {Account} and {Department, Project} with types [Account, Project] pass, while types
        /// [Account] fail the second set. No required sets returns true.
        /// </summary>
        private static bool DoRequiredElementsExist(ReportElementResult reportElementResult, IEnumerable<ReportElementType> elementTypes)
        {
            foreach (RequiredElementTypeSet elementTypeSet in reportElementResult.RequiredElementTypeSets)
            {
                bool typeSetExists = elementTypeSet.Types.Any(t => elementTypes.Contains(t));
                if (!typeSetExists)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Throws instead of returning null, so it must only be called while a single cell is
        /// selected, as PivotCoordinate has already checked.
        /// </summary>
        private string GenerateSheetName(string currentlyActiveSheetName)
        {
            ILocationInfo activeLocation = GetSelectedCellLocation();
            if (activeLocation == null)
            {
                throw new System.InvalidOperationException("Unable to retrieve active cell address when two or more locations are active or if the single location detected is not a cell");
            }

            string activeCellAddressString = this.workbookClient.GetCellAddressString(LocationHelper.GetCellAddress(activeLocation));
            // Two formats are supplied: one filled with the sheet name and cell address, and a
            // unique-id format with an extra null slot. The numeric arguments are passed through
            // unchanged for GetUniqueSheetName to use.
            UniqueStringInput newSheetName = new UniqueStringInput(Resources.ViewBySheetNameFormat, new[] { currentlyActiveSheetName, activeCellAddressString }, 0, Resources.ViewBySheetNameWithUniqueIdFormat, new[] { currentlyActiveSheetName, activeCellAddressString, null }, 0, 2);
            return this.workbookClient.GetUniqueSheetName(newSheetName);
        }

        /// <summary>
        /// Returns the selection only when it is exactly one cell location; a multi-location or
        /// non-cell selection gives null.
        /// </summary>
        private ILocationInfo GetSelectedCellLocation()
        {
            IEnumerable<ILocationInfo> locationInfos = this.applicationClient.LocationProvider.GetSelectedLocations();
            if (locationInfos.HasMoreThanOneItem())
            {
                return null;
            }

            // Only the more-than-one case is screened above, and Single throws when the sequence
            // is empty.
            ILocationInfo selectionLocationInfo = locationInfos.Single();
            if (selectionLocationInfo.TargetIdentity != LocationInfo.CellLocationInfoIdentity)
            {
                return null;
            }

            return selectionLocationInfo;
        }
    }
}
