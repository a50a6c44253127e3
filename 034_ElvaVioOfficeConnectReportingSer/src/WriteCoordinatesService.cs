/*
 * Writes spreadsheet cell values back to the report data instance and maps any per-value messages
 * back onto the cells they came from. Each cell's mapping criteria are resolved through a criteria
 * provider built from the document definition, the report elements and the location manager. Each
 * matched cell becomes a value coordinate of element identities, and all coordinates go to the
 * data access in one SetValuesAsync request. The provider's per-sheet property cache must be
 * enabled before the cell loop and is cleared after it, before the write. Cancellation is checked
 * between the resolve, write and message-mapping phases.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class WriteCoordinatesService : IWriteCoordinatesService
    {
        private readonly IInstanceDataAccess dataAccess;
        private readonly ILocationManager locationManager;

        public WriteCoordinatesService(IInstanceDataAccess dataAccess, ILocationManager locationManager)
        {
            this.dataAccess = Throw.IfNull(
                dataAccess,
                nameof(dataAccess));

            this.locationManager = Throw.IfNull(
                locationManager,
                nameof(locationManager));
        }

        /// <summary>
        /// Callers must pass a non-empty set of cell values. Cells without mapping criteria are
        /// dropped silently and never reach the write request.
        /// </summary>
        public async Task<WriteCoordinatesResult> WriteCoordinatesAsync(
            Document document,
            Sheet sheet,
            IEnumerable<CellValueItem> cellValues,
            ILocationCache locationCache,
            CancellationToken cancellationToken)
        {
            Throw.IfNull(
                document,
                nameof(document));

            Throw.IfNull(
                sheet,
                nameof(sheet));

            Throw.IfNullOrEmpty(
                cellValues,
                nameof(cellValues));

            Throw.IfNull(
                locationCache,
                nameof(locationCache));

            // Get report elements
            var reportElementResult = this.dataAccess.GetElements();

            // Get document definition
            var definition = document
                .GetDefinition<ReportDocumentDefinition>();

            // Create report element result provider
            var elementResultProvider = new ReportElementResultProvider(reportElementResult);
            // When the result provider has no defaults, an empty sequence is used so the report
            // context always gets a non-null set of default element ids.
            var defaultElements = elementResultProvider.Defaults?.Select(d => d.Id) ?? Enumerable.Empty<ReportElementIdentity>();

            var reportContext = new ReportContext(this.dataAccess.DataInstance, elementResultProvider, defaultElements, elementResultProvider.HierarchyResult)
            {
                CriteriaProviderOptions = CriteriaProviderOptions.CollectMessages
            };

            var criteriaProvider = new CriteriaProvider(
                document.Name,
                definition,
                this.locationManager,
                this.dataAccess.CalendarProvider,
                reportContext);

            // Each coordinate stays paired with its source cell address so that messages returned
            // for a coordinate can later be attached to the right row and column.
            var valueCoordinates = new List<(ValueCoordinate ValueCoordinate, CellAddress CellAddress)>();

            // Make sure properties cache is enabled
            criteriaProvider.EnableCaching(sheet.Id, locationCache);

            foreach (var cellValue in cellValues)
            {
                // Get mapping criteria for sheet cell
                CombinedProperties criteria = criteriaProvider.GetCellProperties(sheet, cellValue.CellAddress.Row, cellValue.CellAddress.Column);
                // A null result means the cell is not mapped to any report element, so the cell is
                // skipped.
                if (criteria != null)
                {
                    // Get report element identities for mapping criteria
                    var elementIdentities = criteria.Properties.Criteria.GetElementIdentities(this.dataAccess.DataInstance).Select(e =>
                    {
                        // Wrapped identities are replaced by the identity they wrap, while all
                        // other identities pass through unchanged. The coordinate therefore refers
                        // to the underlying elements.
                        var wrappedElementIdentity = e as WrappedReportElementIdentity;
                        return wrappedElementIdentity == null ? e : wrappedElementIdentity.WrappedElementIdentity;
                    });

                    // Add value coordinate with cell value
                    var valueCoordinate = new ValueCoordinate(elementIdentities, cellValue.CellValue.GetValue<object>());
                    valueCoordinates.Add((valueCoordinate, cellValue.CellAddress));
                }
            }

            // The cache entries for this sheet are cleared once resolution ends, so they last only
            // for this call.
            criteriaProvider.ClearCache(sheet.Id);

            cancellationToken.ThrowIfCancellationRequested();

            // Write cell values
            var setValueRequest = new SetValuesRequest(valueCoordinates.Select(c => c.ValueCoordinate));
            SetValuesResult setValuesResult = await this.dataAccess.SetValuesAsync(setValueRequest, cancellationToken).ConfigureAwait(false);

            // A null write result is treated as plain failure with no messages.
            if (setValuesResult == null)
            {
                return new WriteCoordinatesResult(false);
            }

            // Without coordinate messages there is nothing to map back to cells, so only the
            // overall success flag is returned.
            if (!setValuesResult.HasCoordinateMessages)
            {
                return new WriteCoordinatesResult(setValuesResult.Success);
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Map report message to cell value
            var failedCellRow = 0;
            // failedCellRow counts cells, not messages. A cell with three error messages still
            // adds one, and warnings or other message types never add anything.
            var reportMessages = new List<ReportMessage>();
            foreach (var (ValueCoordinate, CellAddress) in valueCoordinates)
            {
                // Messages are looked up by the coordinate's element identities, so each cell
                // receives the messages that belong to its own coordinate.
                var elementMessages = setValuesResult.GetCoordinateMessages(ValueCoordinate.Elements);
                var failed = false;

                foreach (var elementMessage in elementMessages)
                {
                    reportMessages.Add(new ReportMessage(
                            elementMessage.Message,
                            elementMessage.MessageType,
                            sheet.Id,
                            CellAddress.Row,
                            CellAddress.Column));

                    if (elementMessage.MessageType == ResultMessageType.Error)
                    {
                        failed = true;
                    }
                }

                if (failed)
                {
                    failedCellRow++;
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            // The second argument is true when at least one written cell had no error. For
            // example, with 5 coordinates and 2 failed cells it is 5 > 2, so true; if all 5
            // failed, it is false. It is also false when no cell matched any criteria, because
            // then 0 > 0.
            return new WriteCoordinatesResult(
                setValuesResult.Success,
                valueCoordinates.Count > failedCellRow,
                reportMessages);
        }
    }
}
