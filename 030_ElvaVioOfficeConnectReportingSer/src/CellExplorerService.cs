/*
 * Decides whether the one selected cell of the active report sheet can be explored and, if so,
 * builds the explore result for it. Both public methods start from GetSelectionInfo, which gathers
 * the active workbook, worksheet, document, sheet and selected locations. CanExploreCell checks
 * the shape of the selection and the cell's formula state. Both methods then call
 * GetElementsToExplore, which derives the cell's criteria and returns the element identities, or
 * an empty sequence when exploring is not supported. GetCellExplorerResult runs CanExploreCell
 * first, so the selection and criteria are computed again in that call.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using ElvaVio.Common;
    using ElvaVio.Reporting.DataAdapter;
    using Reporting.Clients.Interfaces;
    using Reporting.Controller;
    using Reporting.DocumentModel;
    using OfficeConnect.DocumentModel;
    using Locations.Spreadsheet;
    using Locations;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class CellExplorerService : ICellExplorerService
    {
        private readonly ApplicationSession session;
        private readonly ISpreadsheetApplicationClient applicationClient;

        public CellExplorerService(ApplicationSession session, ISpreadsheetApplicationClient applicationClient)
        {
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
        }

        /// <summary>
        /// Returns null when CanExploreCell refuses or no identities remain. Otherwise it looks up
        /// each identity in the full element result and passes the elements to the data session. An
        /// identity with no node yields a null element in that sequence.
        /// </summary>
        public CellExplorerResult GetCellExplorerResult()
        {
            if (!this.CanExploreCell())
            {
                return null;
            }

            // The selection is read a second time here; the dereferences rely on CanExploreCell
            // having just confirmed a non-null selection with one cell and a data session.
            var selectionInfo = this.GetSelectionInfo();
            var session = this.session.GetDataSession(selectionInfo.WorkbookClient.Identity);
            var elementsToExplore = GetElementsToExplore(session, selectionInfo).ToArray();

            if (elementsToExplore.Length == 0)
            {
                return null;
            }

            // Unlike the filtering step, this query does not pass ExcludeRules.
            var elementsResult = session.GetElements();

            var elements = elementsToExplore.Select(e => elementsResult.GetElementNode(e)?.Value as ReportElement);

            return session.GetCellExploreResult(elements);            
        }

        /// <summary>
        /// Each check returns false early: no reporting selection or sheet, not exactly one
        /// location, a location that is not a cell, a cell holding a formula, or no data session
        /// for the workbook.
        /// </summary>
        public bool CanExploreCell()
        {
            var selectionInfo = GetSelectionInfo();

            if (selectionInfo == null || selectionInfo.Sheet == null)
            {
                return false;
            }

            if (!selectionInfo.Locations.HasOnlyOneItem())
            {
                return false;
            }

            var location = selectionInfo.Locations.Single();

            if (location.TargetIdentity != Locations.Spreadsheet.LocationInfo.CellLocationInfoIdentity)
            {
                return false;
            }

            // Cells holding a formula are never explorable, even when their row and column carry
            // criteria.
            if (selectionInfo.WorksheetClient.HasFormula(location.GetCellAddress()))
            {
                return false;
            }

            var session = this.session.GetDataSession(selectionInfo.WorkbookClient.Identity);

            if (session == null)
            {
                return false;
            }

            return GetElementsToExplore(session, selectionInfo).Any();
        }

        /// <summary>
        /// Reads the combined cell, row and column properties through a criteria provider in
        /// calc-engine mode. It then filters the element criteria at the report date and vets the
        /// resulting identities against the element result.
        /// </summary>
        static IEnumerable<ReportElementIdentity> GetElementsToExplore(DataSession session, SelectionInfo selectionInfo)
        {
            var resultProvider = new ReportElementResultProvider(session);
            var context = new ReportContext(session.DataInstance, resultProvider, resultProvider.RestrictedTypes) { CriteriaProviderOptions = CriteriaProviderOptions.InsideCalcEngine };

            var definition = selectionInfo.Document.GetDefinition<ReportDocumentDefinition>();
            var criteriaProvider = new CriteriaProvider(selectionInfo.BookName, definition, selectionInfo.WorkbookClient.LocationManager, session, context);

            var cellAddress = LocationHelper.GetCellAddress(selectionInfo.Locations.Single());

            var combinedPropertiesAndRules = criteriaProvider.GetCellProperties(selectionInfo.Sheet, cellAddress.Row, cellAddress.Column);
                
            // A cell is rejected when its properties do not form a valid intersection, carry no
            // criteria, or carry a label.
            if (!IsIntersectionValid(combinedPropertiesAndRules) || 
                !combinedPropertiesAndRules.Properties.HasCriteria ||
                combinedPropertiesAndRules.Properties.Label != null)
            {
                return Enumerable.Empty<ReportElementIdentity>();
            }

            // Rules are excluded here; expression identities are rejected separately below.
            ReportElementResult elementResult = session.GetElements(GetElementsOption.ExcludeRules);

            if (elementResult == null)
            {
                return Enumerable.Empty<ReportElementIdentity>();
            }

            var helper = new ReportElementHelper(elementResult, session.DataInstance, session.CalendarManager);

            var selectionCriteria = helper.GetFilteredElementCriteria(combinedPropertiesAndRules.Properties, definition.ReportDate);
            var elementsToExplore = selectionCriteria.ElementIdentities;

            // Shared with the lambda below and then read by the ElementsRequiredToExplore check.
            // Because Any stops at the first rejection, the set is only complete when no identity
            // was rejected, which is the only case in which the second check runs.
            var distinctElementTypes = new HashSet<ReportElementType>();

            if (elementsToExplore.Any(reportElementIdentity => 
            {
                if (reportElementIdentity.ElementType.KnownElementType == KnownElementType.Expression)
                {
                    //A rule lives at edge of the contained and can actually contain it's own definition
                    //We don't enable cell explore on elements defined by rule
                    return true;
                }
                // Add returns false for a type already seen, so two identities of the same element
                // type fall through to return true and reject the cell.
                if(distinctElementTypes.Add(reportElementIdentity.ElementType))
                {
                    if(reportElementIdentity is CalendarElementIdentity calendarElementIdentity)
                    {
                        // The lambda rejects the cell only when the calendar element exists and
                        // its time hierarchy reports IsDefault as false. A missing element, a
                        // missing hierarchy or a default hierarchy lets the check continue.
                        var element = session.CalendarManager.GetElement(calendarElementIdentity);
                        //Block Cell Explorer for Independent Calendar Elements
                        return element != null && element.DurationType.TimeHierarchyIdentity?.IsDefault == false;
                    }
                    else
                    {
                        return false;
                    }
                }
                return true; 
            }) || elementResult.ElementsRequiredToExplore.Any(e => !distinctElementTypes.Contains(e)))
            {
                // Don't support cell explore for cells where an element requires an explorable element that's not normally referenced. 
                // Criteria knows about it, because it needs to be included in the report, but cell explore does not in order to calculate properly.
                return Enumerable.Empty<ReportElementIdentity>();
            }

            return elementsToExplore;
        }

        /// <summary>
        /// Valid when the cell has its own properties, or when both a row and a column define it; a
        /// row without a column, or a column without a row, is not enough.
        /// </summary>
        static bool IsIntersectionValid(CombinedProperties combinedCellProperties)
        {
            return combinedCellProperties != null &&
                   (combinedCellProperties.CellProperties != null ||
                    (combinedCellProperties.RowProperties != null && combinedCellProperties.ColumnProperties != null));
        }

        /// <summary>
        /// Returns null unless the active workbook and worksheet are reporting ones and the
        /// document manager knows the workbook's document. Sheet can still be null here when the
        /// document has no sheet for the worksheet's id.
        /// </summary>
        SelectionInfo GetSelectionInfo()
        {
            IWorkbookClient workbook = this.applicationClient.GetActiveWorkbookClient();

            if (workbook == null || !workbook.IsReportingWorkbook)
            {
                return null;
            }
            
            IWorksheetClient worksheet = workbook.GetActiveWorksheetClient();

            if (worksheet == null || !worksheet.IsReportingSheet)
            {
                return null;
            }

            Document document = this.session.DocumentManager.GetDocument(workbook.GetDocumentId());

            if (document == null)
            {
                return null;
            }

            return new SelectionInfo
            {
                BookName = workbook.FullName,
                Document = document,
                WorkbookClient = workbook,
                WorksheetClient = worksheet,
                Sheet = document.GetSheet(worksheet.GetSheetId()),
                Locations = this.applicationClient.LocationProvider.GetSelectedLocations()
            };
        }

        sealed class SelectionInfo
        {
            public string BookName { get; set; }
            public Document Document { get; set; }
            public IWorkbookClient WorkbookClient { get; set; }
            public IWorksheetClient WorksheetClient { get; set; }
            public Sheet Sheet { get; set; }
            public IEnumerable<ILocationInfo> Locations { get; set; }
        }
    }
}
