using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Resolves the report elements a single selected cell filters on and sends the configured
    /// coordinate action for them to the data service.
    /// </summary>
    public class CoordinateOperation : ICoordinateOperation
    {
        private readonly CoordinateAction coordinateAction;
        private readonly IDataAccessClient dataAccessClient;
        private readonly ICriteriaAccessFactory criteriaAccessFactory;
        private readonly SelectionInfoHelper selectionInfoHelper;

        public CoordinateOperation(CoordinateAction coordinateAction,
                                   IDataAccessClient dataAccessClient,
                                   ICriteriaAccessFactory criteriaAccessFactory,
                                   ISpreadsheetApplicationClientAsync applicationClient,
                                   ILocationProviderAsync locationProvider,
                                   IDocumentManager documentManager)
        {
            this.coordinateAction = Throw.IfNull(coordinateAction, nameof(coordinateAction));
            this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
            this.criteriaAccessFactory = Throw.IfNull(criteriaAccessFactory, nameof(criteriaAccessFactory));
            // The helper is built here from the spreadsheet clients, so these three are not
            // null-checked like the other dependencies.
            this.selectionInfoHelper = new SelectionInfoHelper(applicationClient, locationProvider, documentManager);
        }

        /// <summary>
        /// Runs the full validation, including service calls, so it costs as much as preparing an
        /// execution.
        /// </summary>
        public async Task<bool> CanExecute()
        {
            var selectionInfo = await this.selectionInfoHelper.GetSelectionInfo().ConfigureAwait(false);
            var coordinateElements = await this.ValidateCoordinate(selectionInfo).ConfigureAwait(false);
            return coordinateElements.Any();
        }

        public async Task<CoordinateActionResult> Execute(CancellationToken cancellationToken)
        {
            // Selection is read and validated again rather than reused from the check, since it
            // may have changed between the two calls.
            var selectionInfo = await this.selectionInfoHelper.GetSelectionInfo().ConfigureAwait(false);
            var validatedElements = await this.ValidateCoordinate(selectionInfo).ConfigureAwait(false);
            if (!validatedElements.Any())
            {
                // Null, not an empty result, tells the caller nothing was sent to the service.
                return null;
            }

            var request = new CoordinateActionRequest(this.coordinateAction.Identity, validatedElements);
            var provider = await this.dataAccessClient.CreateCoordinateActionResultProviderAsync().ConfigureAwait(false);
            return await provider.GetCoordinateActionResultAsync(request, cancellationToken).ConfigureAwait(false);
        }

        private async Task<IEnumerable<ReportElement>> GetCoordinateElements(SelectionInfo selectionInfo)
        {
            var reportDefinition = selectionInfo.Document.GetDefinition<ReportDocumentDefinition>();
            var dataInstance = await this.dataAccessClient.GetDataInstanceAsync().ConfigureAwait(false);

            // The criteria provider is built for this workbook and report definition, so the cell
            // properties below reflect the current document.
            var criteriaProvider = await this.criteriaAccessFactory.CreateCriteriaProviderAsync(dataInstance, selectionInfo.BookName, reportDefinition, true).ConfigureAwait(false);

            // In Excel we support the selection of only one cell. Plus, there could not be a selection of a report element.
            var cellAddress = LocationHelper.GetCellAddress(selectionInfo.Locations.Single());

            // Row, column and cell properties come back combined; the intersection check below
            // decides whether they pin down one coordinate.
            var combinedCellProperties = await criteriaProvider.GetCellPropertiesAsync(selectionInfo.Sheet, cellAddress.Row, cellAddress.Column).ConfigureAwait(false);
            if (!IsIntersectionValid(combinedCellProperties))
            {
                return Array.Empty<ReportElement>();
            }

            var reportElementAccess = await this.dataAccessClient.CreateElementAccessAsync().ConfigureAwait(false);
            var calendarElementAccess = await this.dataAccessClient.CreateCalendarElementAccessAsync().ConfigureAwait(false);
            var calendarInfoProvider = await this.dataAccessClient.CreateCalendarInfoProviderAsync().ConfigureAwait(false);

            var reportElementHelper = new ReportElementHelper(reportElementAccess, calendarInfoProvider, calendarElementAccess, dataInstance);

            // This will resolve the filtered element from the cell properties for our cell only.
            // It gives us the what criteria will be submitted in the data request.
            var filteredElement = await reportElementHelper.GetFilteredElementIdentitiesAsync(combinedCellProperties.Properties, reportDefinition.ReportDate).ConfigureAwait(false);

            // Filtered identities are turned into nodes; nodes that are not report elements are
            // dropped by the type filter below.
            var reportElements = await reportElementAccess.GetNodesAsync(filteredElement.FilteredIdentities).ConfigureAwait(false);

            return reportElements.AllResults.Select(n => n.Value).OfType<ReportElement>();
        }

        /// <summary>
        /// Valid only when cell properties exist, or both row and column properties do, the
        /// combined properties carry at least one criterion, and the cell is not a label.
        /// </summary>
        private static bool IsIntersectionValid(CombinedProperties combinedCellProperties)
        {
            // We have two ways of targetting one column and one row in the same time.
            // Normally the cell properties contains the combination but if we have a calendar column for a report element with multiple calendars we based our calendar row on the selected value in the column.
            // So, the row itself must not have any mention/criteria for the calendar property.
            return combinedCellProperties != null &&
                   (combinedCellProperties.CellProperties != null || (combinedCellProperties.RowProperties != null && combinedCellProperties.ColumnProperties != null)) &&
                   combinedCellProperties.Properties.HasCriteria && // We need at least one criteria (mention, TimeSpread,...) to make this operation meaningful.
                   combinedCellProperties.Properties.Label == null; // Not allowed on a label
        }

        /// <summary>
        /// Cheap checks run first so the data service is queried only for one plain cell; any
        /// failed check yields an empty list, never null.
        /// </summary>
        private async Task<IEnumerable<ReportElement>> ValidateCoordinate(SelectionInfo selectionInfo)
        {
            // Without selection no execution
            if (selectionInfo == null)
            {
                return Array.Empty<ReportElement>();
            }

            // No coordinate operation on multiple/union/intersection of location infos
            if (!selectionInfo.Locations.HasOnlyOneItem())
            {
                return Array.Empty<ReportElement>();
            }

            // An operation could not be executed on Report Elements
            var locationInfo = selectionInfo.Locations.Single();
            if (locationInfo.TargetIdentity != LocationInfo.CellLocationInfoIdentity)
            {
                return Array.Empty<ReportElement>();
            }

            // A cell holding a formula is rejected even when it sits inside the report, so the
            // action only targets plain value cells.
            var formulaCells = await selectionInfo.WorksheetClient.GetFormulaCellsAsync(new[] { LocationHelper.GetCellAddress(locationInfo) }, CancellationToken.None).ConfigureAwait(false);
            if (formulaCells.Any())
            {
                return Array.Empty<ReportElement>();
            }

            var coordinateElements = await this.GetCoordinateElements(selectionInfo).ConfigureAwait(false);
            // The action itself has the last word; if it refuses these elements the caller sees
            // the same empty result as a bad selection.
            return this.coordinateAction.CanExecute(coordinateElements) ? coordinateElements : Array.Empty<ReportElement>();
        }
    }
}
