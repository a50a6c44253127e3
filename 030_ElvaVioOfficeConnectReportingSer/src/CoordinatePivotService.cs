/*
 * Pivots a report coordinate from the active cell into a new sheet. GetElementsToViewBy reads the
 * single selected, formula-free cell of a reporting sheet, resolves its criteria and turns its
 * element identities into ElementInfo items. GetElementsToPivotOn keeps those items that are
 * neither time elements nor filter-only. PivotCoordinate checks the required element types, shows
 * the pivot dialog and splits the elements into column, row and other lists. AddReport then
 * creates a sheet, runs CoordinatePivotAction, writes descriptions for the new locations and
 * refreshes. CanPivotCoordinate runs the same lookups without showing any UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions.ActionInputs;
using ElvaVio.Reporting.DataAdapter;
using ISpreadsheetApplicationClient = ElvaVio.OfficeConnect.Reporting.Clients.Interfaces.ISpreadsheetApplicationClient;
using Location = ElvaVio.OfficeConnect.Locations.ILocationInfo;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	public class CoordinatePivotService : ICoordinatePivotService
	{
		private readonly ISpreadsheetApplicationClient applicationClient;
		private readonly IRefreshRunner refreshRunner;
		private readonly IWorkbookClient workbookClient;
		private readonly DocumentManager documentManager;
		private readonly ApplicationSession applicationSession;
		private readonly DataSession dataSession;

		/// <summary>
		/// The workbook client and its data session are taken from the workbook that is active at
		/// construction, and later calls keep using them.
		/// </summary>
		public CoordinatePivotService(ISpreadsheetApplicationClient applicationClient, ApplicationSession applicationSession, IRefreshRunner refreshRunner)
		{
			this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
			this.workbookClient = applicationClient.GetActiveWorkbookClient() ?? throw new ArgumentException("Unable to get workbook client", nameof(applicationClient));
			this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
			this.documentManager = this.applicationSession.DocumentManager ?? throw new ArgumentException("Unable to get document manager from the session", nameof(applicationSession));
			this.refreshRunner = refreshRunner ?? throw new ArgumentNullException(nameof(refreshRunner));

			// The data session is looked up by the workbook's identity, so it belongs to the same
			// workbook as workbookClient.
			dataSession = applicationSession.GetDataSession(workbookClient.Identity);
		}

		/// <summary>
		/// Returns silently when nothing can be pivoted, when no element result exists, or when the
		/// user cancels. It shows a message only when required element types are missing.
		/// </summary>
		public void PivotCoordinate()
		{
			var elementsToViewBy = GetElementsToViewBy();
			var elementsToPivotOn = GetElementsToPivotOn(elementsToViewBy);

			if (elementsToPivotOn.IsNullOrEmpty())
			{
				return;
			}

			var elementResult = dataSession.GetElements();
			if (elementResult == null)
			{
				return;
			}

			// Required types are checked against all view-by elements, including time and
			// filter-only ones, not just the pivotable subset.
			if (!DoRequiredElementsExist(elementResult, elementsToViewBy.Select(i => i.Id.ElementType)))
			{
				applicationClient.DialogClient.ShowMessage(Strings.ViewByRequiredElementsErrorMessage);
				return;
			}

			// The dialog is offered only the pivotable elements, together with element access
			// built from the current element result.
			var userSelection = applicationClient.CoordinatePivotClient.ShowDialog(elementsToPivotOn, new ReportElementResultProvider(elementResult).ReportElementAccess);

			if (userSelection == null)
			{
				//User cancelled. No action needs to be taken
				return;
			}

			AddReport(GetCoordinatePivotSelectionResult(elementsToViewBy, userSelection));
		}

		/// <summary>
		/// Re-reads the selection and criteria on every call. It returns true when at least one
		/// non-time, non-filter-only element is found.
		/// </summary>
		public bool CanPivotCoordinate()
		{
			var elementsToViewBy = GetElementsToViewBy();
			var elementsToPivotOn = GetElementsToPivotOn(elementsToViewBy);

			return elementsToPivotOn.Any();
		}

		/// <summary>
		/// Returns empty when the data session has no element result.
		/// </summary>
		private IEnumerable<ElementInfo> GetElementsToPivotOn(IEnumerable<ElementInfo> allElements)
		{
			var elementResult = dataSession.GetElements();
			if (elementResult == null)
			{
				return Enumerable.Empty<ElementInfo>();
			}

			var elementsToPivotOn = allElements?.Where(i => i.Id.ElementType.KnownElementType != KnownElementType.Time && 
				!elementResult.IsFilterOnlyElement(i.Id));
			return elementsToPivotOn;
		}

		/// <summary>
		/// For example, say the user picks Account A as the row element and Department as the
		/// column type, and the elements are Account A, Account B, Department X, Project P and time
		/// T. Account A is dropped, B goes to rows, X goes to columns and P goes to other. T is not
		/// of the Non1D type, so it goes to columns, giving columns [X, T], rows [B] and other [P].
		/// </summary>
		private static CoordinatePivotSelectionResult GetCoordinatePivotSelectionResult(IEnumerable<ElementInfo> elements, CoordinatePivotUserSelection userSelection)
		{
			List<ReportElementIdentity> columnElements = new List<ReportElementIdentity>();
			List<ReportElementIdentity> otherCoordinateElements = new List<ReportElementIdentity>();
			List<ReportElementIdentity> rowElements = new List<ReportElementIdentity>();

			// Since the coordinate selected to pivot on, treat the coordinate element independently
			ElementInfo possibleTimeElement = null;
			foreach(var element in elements)
			{
				if (element.Id.ElementType.KnownElementType == KnownElementType.Time)
				{
					// If several time elements are present, only the last one seen is kept.
					possibleTimeElement = element;
				}
				else
				{
					// rowElement(aka CoordinateElementType) is included independently in row, column or non1-D dimension, 
					if (element.Id == (EntityIdentity)userSelection.RowElement)
						continue;

					if (element.Id.ElementType == userSelection.ColumnElementType)
					{
						columnElements.Add(element.Id);
						continue;
					}

					if (element.Id.ElementType == userSelection.RowElement.ElementType)
					{
						rowElements.Add(element.Id);
						continue;
					}

					otherCoordinateElements.Add(element.Id);
				}
			}

			if (possibleTimeElement != null)
			{
				// The time element joins the rows when the chosen row element is of the Non1D
				// type, and the columns otherwise.
				if (userSelection.RowElement.ElementType.KnownElementType == KnownElementType.Non1D)
				{
					rowElements.Add(possibleTimeElement.Id);
				}
				else
				{
					columnElements.Add(possibleTimeElement.Id);
				}
			}

			return new CoordinatePivotSelectionResult(userSelection, columnElements, otherCoordinateElements, rowElements);
		}

		/// <summary>
		/// The sheet name is generated from the active sheet and the selected cell before the new
		/// sheet is created.
		/// </summary>
		private void AddReport(CoordinatePivotSelectionResult coordinatePivotSelectionResult)
		{
			string activeSheetName = this.workbookClient.GetActiveWorksheetClient().SheetName;
			string targetSheetName = this.GenerateSheetName(activeSheetName);
			var newSheetId = workbookClient.CreateNonReportingSheet(activeSheetName);
			var newWorksheetClient = workbookClient.GetWorksheetClient(newSheetId);
			newWorksheetClient.SheetName = targetSheetName;

			var document = applicationSession.DocumentManager.GetDocument(workbookClient.GetDocumentId());
			var coordinatePivotActionInput = new CoordinatePivotActionInput(applicationClient.ApplicationSettings, workbookClient, newWorksheetClient, dataSession, documentManager, document, targetSheetName, coordinatePivotSelectionResult);
			var coordinatePivotAction = new CoordinatePivotAction(coordinatePivotActionInput);
			ActionResult actionResult = coordinatePivotAction.Execute();
			// Any result other than success stops here after a verbose log, so no descriptions are
			// written and no refresh runs.
			if (actionResult != ActionResult.Success)
			{
				Logger.WriteVerbose("CoordinatePivotAction execution failed.");
				return;
			}

			DateTime reportDate = document.GetDefinition<ReportDocumentDefinition>().ReportDate;
			var contentService = new ContentService(dataSession, document);

			// Descriptions cover only the locations the action created, and they use a fresh
			// ContentService over the same data session and document.
			var descriptions = contentService.GetDescription(coordinatePivotAction.NewLocations);

			// The grid is updated without overwriting existing values, and the new sheet gets
			// focus while screen updates are suppressed.
			applicationClient.ExecuteWithoutScreenUpdates(() =>
			{
				IGridPresenter excelGridPresenter = newWorksheetClient.GridPresenter;
				excelGridPresenter.Update(descriptions, overwrite: false);
				newWorksheetClient.Focus();
			});

			// Runs after the new sheet has been given focus.
			refreshRunner.RefreshActiveSheet(workbookClient);
		}

		/// <summary>
		/// Returns empty unless the workbook and active sheet are reporting ones, the document
		/// exists, and exactly one cell without a formula is selected.
		/// </summary>
		private IEnumerable<ElementInfo> GetElementsToViewBy()
        {
			var emptyResult = Enumerable.Empty<ElementInfo>();

			if (this.workbookClient?.IsReportingWorkbook != true)
			{
				return emptyResult;
			}

			var worksheetClient = workbookClient.GetActiveWorksheetClient();

			if (worksheetClient?.IsReportingSheet != true)
			{
				return emptyResult;
			}

			OfficeConnect.DocumentModel.Document document = applicationSession.DocumentManager.GetDocument(workbookClient.GetDocumentId());
			if (document == null)
			{
				return emptyResult;
			}

			var activeCellLocation = GetSelectedCellLocation();
			if (activeCellLocation == null || worksheetClient.HasFormula(LocationHelper.GetCellAddress(activeCellLocation)))
			{
				return emptyResult;
			}

			string documentFullName = this.workbookClient.FullName;
			Sheet sheet = document.GetSheet(worksheetClient.GetSheetId());
			var cell = LocationHelper.GetCellAddress(activeCellLocation);
			var reportContextCache = new ReportElementResultProvider(dataSession);
			// throwIfNoElements is set, so this context throws rather than carrying on when no
			// elements are available.
			var reportContext = new ReportContext(dataSession.DataInstance, reportContextCache, throwIfNoElements: true);
			var criteriaProvider = new CriteriaProvider(documentFullName, document.GetDefinition<ReportDocumentDefinition>(), workbookClient.LocationManager, dataSession, reportContext);
			var combinedProperties = criteriaProvider.GetCellProperties(sheet, cell.Row, cell.Column);

			// Cells with no criteria or with a label are rejected. So are cells whose criteria
			// come only from single coordinate properties with no cell properties of their own.
			if (combinedProperties?.Properties == null ||
				!combinedProperties.Properties.HasCriteria ||
				combinedProperties.Properties.Label != null ||
				(combinedProperties.CellProperties == null && combinedProperties.HasSingleCoordinateProperties))
			{
				return emptyResult;
			}

			var elementResult = dataSession.GetElements();
			if (elementResult == null)
			{
				return emptyResult;
			}

			DataInstance dataInstance = dataSession.DataInstance;
			var reportElementIdentities = combinedProperties.Properties.Criteria.GetElementIdentities(dataInstance);
			// Summary elements and elements without members are excluded, and each element is
			// refreshed. No coordinate pivot element is passed.
			var elementInfoHelper = new ElementInfoHelper(dataSession, reportContextCache, documentManager.GetValidReportDate(dataSession, applicationClient));
			IEnumerable<ElementInfo> elementInfos = elementInfoHelper.GetReportElementsInfo(reportElementIdentities, allowNoMembers: false, coordinatePivotElement: null, refreshElement: true, allowSummaryElement: false);
			return elementInfos;
		}

		/// <summary>
		/// Each required set must share at least one type with the given types, and with no
		/// required sets the result is true. For example, sets {A} and {B, C} checked against types
		/// [A, D] return false at the second set.
		/// </summary>
		private static bool DoRequiredElementsExist(ReportElementResult reportElementResult, IEnumerable<ReportElementType> elementTypes)
		{
			foreach(var requiredElementTypeSet in reportElementResult.RequiredElementTypeSets)
			{
				if (!requiredElementTypeSet.Types.Any(t => elementTypes.Contains(t)))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Throws if the selection is not a single cell. The name is formed from the active sheet
		/// name and the cell's address string, with a second format that takes an extra unique-id
		/// slot when a variant is needed.
		/// </summary>
		private string GenerateSheetName(string currentlyActiveSheetName)
        {
			var location = this.GetSelectedCellLocation();

			if (location == null)
				throw new InvalidOperationException("Unable to retrieve active cell address when two or more locations are active or if the single location detected is not a cell");

			var cellAddressString = this.workbookClient.GetCellAddressString(LocationHelper.GetCellAddress(location));

			return this.workbookClient.GetUniqueSheetName(new UniqueStringInput(Properties.Resources.ViewBySheetNameFormat, new[] { currentlyActiveSheetName, cellAddressString }, 0,
				Properties.Resources.ViewBySheetNameWithUniqueIdFormat, new[] { currentlyActiveSheetName, cellAddressString, null }, 0, 2));
		}

		/// <summary>
		/// Returns null when no location or more than one location is selected, or when the single
		/// location is not a cell.
		/// </summary>
		private Location GetSelectedCellLocation()
		{
			var selectedLocations = applicationClient.LocationProvider.GetSelectedLocations();

			if (selectedLocations.HasMoreThanOneItem())
				return null;

			var location = selectedLocations.SingleOrDefault();
			if (location == null || location.TargetIdentity != LocationInfo.CellLocationInfoIdentity)
				return null;

			return location;
		}
	}
}
