/*
 * Contract that writes a batch of cell values into one sheet of a document asynchronously. It uses
 * a location cache to look up locations, and the caller can cancel it through the token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public interface IWriteCoordinatesService
    {
        Task<WriteCoordinatesResult> WriteCoordinatesAsync(
            Document document,
            Sheet sheet,
            IEnumerable<CellValueItem> cellValues, 
            ILocationCache locationCache,
            CancellationToken cancellationToken);
    }
}
