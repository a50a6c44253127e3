/*
 * Writes a set of cell values to a grid; the call takes a cancellation token so callers can
 * abandon it.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using System.Collections.Generic;
using System.Threading;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IEmptyGridPresenter
    {
        void Update(IEnumerable<CellValueItem> cells, CancellationToken cancellationToken);
    }
}
